/*
 * Maps integer file IDs to a prefab's components through two serialized parallel arrays, where
 * fileIDs[i] belongs to fileComponents[i]. FindComponent searches the IDs linearly. FindFileID
 * uses a dictionary from instance ID to file ID, built on its first call, and falls back to a
 * linear search. OnDestroy drops both arrays.
 */
namespace ZALVATIA {
    using System.Collections.Generic;
    using UnityEngine;

    [ExecuteInEditMode]
    public sealed class PrefabRoot : MonoBehaviour {
        [SerializeField]
        private int[] fileIDs;

        [SerializeField]
        private Component[] fileComponents;

        [SerializeField]
        private int prefabGuid;

        /// <summary>
        /// Not serialized, so it is rebuilt after each load; it is built once and not refreshed if
        /// the arrays change later.
        /// </summary>
        private Dictionary<int, int> componentToFileIDDictionary;

        public int PrefabGuid {
            get {
                return this.prefabGuid;
            }
        }

        /// <summary>
        /// Returns the component at the first matching index, or null when no ID matches.
        /// </summary>
        public Component FindComponent(int fileID) {
            var arrayLength = this.fileIDs.Length;
            for (var i = 0; i < arrayLength; i ++) {
                if (this.fileIDs[i] == fileID) {
                    return this.fileComponents[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when the component is absent or the arrays are empty. The first call builds
        /// the cache and returns its result directly; later calls try the cache, then compare by
        /// Unity equality.
        /// </summary>
        public int FindFileID(Component comp) {
            var arrayLength = this.fileComponents.Length;
            if (arrayLength > 0) {
                var tstCompID = comp.GetInstanceID();

                if (this.componentToFileIDDictionary == null) { // build dictionary
                    return this.BuildComponentToFileIDDictionary(tstCompID);
                }

                int fileID;
                if (this.componentToFileIDDictionary.TryGetValue(tstCompID, out fileID)) {
                    return fileID;
                }
            }

            for (int i = 0; i < arrayLength; i ++) {
                if (this.fileComponents[i] == comp) {
                    return this.fileIDs[i];
                }
            }
            return 0;
        }

        private int BuildComponentToFileIDDictionary(int tstCompID) {
            int result = 0;
            var arrayLength = this.fileComponents.Length;
            this.componentToFileIDDictionary = new Dictionary<int, int>(arrayLength);
            for (int i = 0; i < arrayLength; i ++) {
                var comp = this.fileComponents[i];
                // Unity's bool conversion skips null and destroyed components, so they never enter
                // the dictionary.
                if (comp) {
                    var fileID = this.fileIDs[i];
                    var compID = this.fileComponents[i].GetInstanceID();
                    if (compID == tstCompID) {
                        result = fileID;
                    }
                    // With a component listed twice, the later index wins here and in result,
                    // whereas the linear search in FindFileID returns the first.
                    this.componentToFileIDDictionary[compID] = fileID;
                }
            }
            return result;
        }

        public void OnDestroy() {
            this.ReleaseObjectReferences();
        }

        internal void ReleaseObjectReferences() {
            this.fileIDs = null;
            this.fileComponents = null;
        }
    }
}
