/*
 * Holds lookup tables for prefab linking and registers typed invokers for Unity components with
 * DelegateSupport. One table names seven component types in assembly-qualified form, one lists
 * property names, and one holds capitalized forms of most of those names. Each registered lambda
 * takes an untyped target and an object array, casts the target to a component type and parms[0]
 * to the value type, then calls a stored delegate or sets one property, and returns null. A static
 * constructor runs once, just before the class is first used, so all of this happens on first
 * access to any of the arrays.
 */
namespace ZALVATIA {
    using System;
    using UnityEngine;
    
    internal static class PrefabLinkGlobals {
        
        public static string[] PrefabLinkGlobalAssemblies;
        
        /// <summary>
        /// Spelled as on the Unity components; localPosition, localRotation, localScale,
        /// castShadows, receiveShadows, enabled, isTrigger, size and center also get setters
        /// registered below.
        /// </summary>
        public static string[] PrefabLinkGlobalStrings;
        
        /// <summary>
        /// Fourteen capitalized forms of entries above; EditorOnly, m_ScaleInLightmap, size and
        /// center have no counterpart here.
        /// </summary>
        public static string[] PrefabLinkGlobalStrings_Legacy;
        
        static PrefabLinkGlobals() {
            PrefabLinkGlobalAssemblies = new string[] {
                    "UnityEngine.Animator, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
                    "UnityEngine.Camera, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
                    "UnityEngine.Light, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
                    "UnityEngine.Transform, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
                    "UnityEngine.MeshCollider, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
                    "UnityEngine.MeshRenderer, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
                    "UnityEngine.BoxCollider, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null"};
            PrefabLinkGlobalStrings = new string[] {
                    "enabled",
                    "EditorOnly",
                    "localPosition",
                    "localRotation",
                    "localScale",
                    "castShadows",
                    "lightmapIndex",
                    "lightmapTilingOffset",
                    "receiveShadows",
                    "useLightProbes",
                    "m_ScaleInLightmap",
                    "convex",
                    "isTrigger",
                    "material",
                    "mesh",
                    "smoothSphereCollisions",
                    "size",
                    "center"};
            PrefabLinkGlobalStrings_Legacy = new string[] {
                    "Enabled",
                    "LocalPosition",
                    "LocalRotation",
                    "LocalScale",
                    "CastShadows",
                    "LightmapIndex",
                    "LightmapTilingOffset",
                    "ReceiveShadows",
                    "UseLightProbes",
                    "Convex",
                    "IsTrigger",
                    "Material",
                    "Mesh",
                    "SmoothSphereCollisions"};
            // The target is cast to Transform and parms[0] is unboxed to Vector3, so parms must
            // hold at least one element. A boxed value of another type, such as a Quaternion,
            // throws InvalidCastException, and a null element throws NullReferenceException on
            // unboxing. The null return fills the object result that an Action does not produce.
            DelegateSupport.RegisterActionType<UnityEngine.Transform, Vector3>(
                (target, parms, @delegate) => {
                    ((Action<UnityEngine.Transform, Vector3>)(@delegate))(((UnityEngine.Transform)(target)), ((Vector3)(parms[0])));
                    return null;
                });
            DelegateSupport.RegisterActionType<UnityEngine.Transform, Quaternion>(
                (target, parms, @delegate) => {
                    ((Action<UnityEngine.Transform, Quaternion>)(@delegate))(((UnityEngine.Transform)(target)), ((Quaternion)(parms[0])));
                    return null;
                });
            // Registered on the base class Renderer rather than MeshRenderer, so the cast accepts
            // any Renderer subclass as target.
            DelegateSupport.RegisterActionType<UnityEngine.Renderer, bool>(
                (target, parms, @delegate) => {
                    ((Action<UnityEngine.Renderer, bool>)(@delegate))(((UnityEngine.Renderer)(target)), ((bool)(parms[0])));
                    return null;
                });
            // ParticleSystem appears only in this registration, not among the type names listed
            // above.
            DelegateSupport.RegisterActionType<UnityEngine.ParticleSystem, bool>(
                (target, parms, @delegate) => {
                    ((Action<UnityEngine.ParticleSystem, bool>)(@delegate))(((UnityEngine.ParticleSystem)(target)), ((bool)(parms[0])));
                    return null;
                });
            DelegateSupport.RegisterActionType<UnityEngine.Collider, bool>(
                (target, parms, @delegate) => {
                    ((Action<UnityEngine.Collider, bool>)(@delegate))(((UnityEngine.Collider)(target)), ((bool)(parms[0])));
                    return null;
                });
            // Collider gets a second invoker here, this one for a float argument instead of a
            // bool.
            DelegateSupport.RegisterActionType<UnityEngine.Collider, float>(
                (target, parms, @delegate) => {
                    ((Action<UnityEngine.Collider, float>)(@delegate))(((UnityEngine.Collider)(target)), ((float)(parms[0])));
                    return null;
                });
            DelegateSupport.RegisterActionType<UnityEngine.MeshCollider, bool>(
                (target, parms, @delegate) => {
                    ((Action<UnityEngine.MeshCollider, bool>)(@delegate))(((UnityEngine.MeshCollider)(target)), ((bool)(parms[0])));
                    return null;
                });
            // Mesh is a reference type, so a null parms[0] passes the cast and the delegate
            // receives null, unlike the value-type variants above, where unboxing null throws.
            DelegateSupport.RegisterActionType<UnityEngine.MeshCollider, Mesh>(
                (target, parms, @delegate) => {
                    ((Action<UnityEngine.MeshCollider, Mesh>)(@delegate))(((UnityEngine.MeshCollider)(target)), ((Mesh)(parms[0])));
                    return null;
                });
            // Setters are registered per component type and property name, matching entries of
            // PrefabLinkGlobalStrings. Each assigns parms[0] straight to the property, without a
            // stored delegate.
            DelegateSupport.RegisterSetMethod<UnityEngine.Transform>(
                "localPosition",
                (target, parms) => {
                    ((UnityEngine.Transform)(target)).localPosition = ((Vector3)(parms[0]));
                    return null;
                });
            DelegateSupport.RegisterSetMethod<UnityEngine.Transform>(
                "localRotation",
                (target, parms) => {
                    ((UnityEngine.Transform)(target)).localRotation = ((Quaternion)(parms[0]));
                    return null;
                });
            DelegateSupport.RegisterSetMethod<UnityEngine.Transform>(
                "localScale",
                (target, parms) => {
                    ((UnityEngine.Transform)(target)).localScale = ((Vector3)(parms[0]));
                    return null;
                });
            // Registered for MeshRenderer but casting to Renderer, where castShadows and
            // receiveShadows are declared, so this lambda would work for any Renderer target.
            DelegateSupport.RegisterSetMethod<UnityEngine.MeshRenderer>(
                "castShadows",
                (target, parms) => {
                    ((UnityEngine.Renderer)(target)).castShadows = ((bool)(parms[0]));
                    return null;
                });
            DelegateSupport.RegisterSetMethod<UnityEngine.MeshRenderer>(
                "receiveShadows",
                (target, parms) => {
                    ((UnityEngine.Renderer)(target)).receiveShadows = ((bool)(parms[0]));
                    return null;
                });
            // One lambda serves both BoxCollider and MeshCollider because it casts to their common
            // base Collider, which declares enabled and isTrigger.
            Func<object, object[], object> setColliderEnabled = (target, parms) => {
                ((UnityEngine.Collider)(target)).enabled = ((bool)(parms[0]));
                return null;
            }
            ;
            DelegateSupport.RegisterSetMethod<UnityEngine.BoxCollider>("enabled", setColliderEnabled);
            DelegateSupport.RegisterSetMethod<UnityEngine.MeshCollider>("enabled", setColliderEnabled);
            Func<object, object[], object> setColliderIsTrigger = (target, parms) => {
                ((UnityEngine.Collider)(target)).isTrigger = ((bool)(parms[0]));
                return null;
            }
            ;
            DelegateSupport.RegisterSetMethod<UnityEngine.BoxCollider>("isTrigger", setColliderIsTrigger);
            DelegateSupport.RegisterSetMethod<UnityEngine.MeshCollider>("isTrigger", setColliderIsTrigger);
            // size and center exist only on BoxCollider, so they are registered for it alone.
            // Names such as lightmapIndex, convex, material and mesh get no setter in this
            // constructor.
            DelegateSupport.RegisterSetMethod<UnityEngine.BoxCollider>(
                "size",
                (target, parms) => {
                    ((UnityEngine.BoxCollider)(target)).size = ((Vector3)(parms[0]));
                    return null;
                });
            DelegateSupport.RegisterSetMethod<UnityEngine.BoxCollider>(
                "center",
                (target, parms) => {
                    ((UnityEngine.BoxCollider)(target)).center = ((Vector3)(parms[0]));
                    return null;
                });
        }
    }
}
