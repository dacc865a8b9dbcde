/*
 * Collects client data from registered serializers, wraps each one's JSON in <tag>json</tag>
 * markers and joins them into one string, which is written through ProfileManager in
 * 2048-character chunks. Reading reverses this: DeserializeClientData fetches and decodes the
 * stored string and keeps it in decodedClientData while each serializer pulls out its own section
 * with DeSerializeClientDataFromTag, then clears it. A serialize request only sets a flag that
 * LateUpdate acts on. Quotes and slashes are swapped for escape tokens before writing and restored
 * on reading.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using LitJson;
using System;

public class SerializationManager : MonoSingletonAuto<SerializationManager>
{
    private bool doSerializeClientData;
    /// <summary>
    /// Filled only while DeserializeClientData runs; at any other time it is empty, so
    /// DeSerializeClientDataFromTag returns default(T).
    /// </summary>
    private string decodedClientData = String.Empty;        //stashes clientdata for deserializer

    private Dictionary<string, IClientDataSerializer> tagToClientSerializeInterfaceMap = new Dictionary<string, IClientDataSerializer>();
    
    void LateUpdate()
    {
        UpdateClientData();
    }
    
    public T DeSerializeFromTag<T>(string tag, string tagJSON)
    {
        //get the json portion of the tag
        string ClientDataJSON = ExtractJSONFromTag(tag, tagJSON);

        //no tag yet
        if (ClientDataJSON == null)
        {
            return default(T);
        }

        //convert to object
        T deserialized = LitJson.JsonMapper.ToObject<T>(ClientDataJSON);
        
        return deserialized;
    }
    
    public T DeSerializeClientDataFromTag<T>(string tag)
    {
        return DeSerializeFromTag<T>(tag, decodedClientData);
    }

    public void RegisterClientDataSerializer(IClientDataSerializer iFace)
    {
        // Keyed by the serializer's own tag, so registering a second serializer with the same tag
        // replaces the first.
        tagToClientSerializeInterfaceMap[iFace.ClientDataTag()] = iFace; 
    }

    public void DeRegisterClientDataSerializer(string tag)
    {
        tagToClientSerializeInterfaceMap.Remove(tag);
    }

    public void RequestSerializeClientData()
    {
        // Deferred, so several requests in one frame lead to a single serialization in LateUpdate.
        doSerializeClientData = true;
    }

    public void RequestDeserializeClientData()
    {
        DeserializeClientData();
    }

    private string SerializeClientData()
    {
        StringBuilder aggregateClientData = new StringBuilder();

        foreach (KeyValuePair<string, IClientDataSerializer> serializerPair in tagToClientSerializeInterfaceMap)
        {
            object objToSerialize = serializerPair.Value.SerializeClientData();

            string json = LitJson.JsonMapper.ToJson(objToSerialize);

            //make the tags!
            string openTag;
            string closeTag;
            // ExtractJSONFromTag relies on each section having exactly this <tag>json</tag> form.
            ResolveTagTokens(serializerPair.Key, out openTag, out closeTag);
            aggregateClientData.Append(openTag);
            aggregateClientData.Append(json);
            aggregateClientData.Append(closeTag); 

        }

        string final = aggregateClientData.ToString();

        Debug.Log("Serialize client data");
        Debug.Log(final);
        return final; 
    }

    private void DeserializeClientData()
    {
        decodedClientData = String.Empty;

        // This must be filled before the loop below, because the serializers read it from inside
        // their DeserializeClientData calls.
        if (MonoSingletonAuto<ProfileManager>.Instance.DEPRECATEDClientData() != null)
        {
            decodedClientData = URLDecodeClientData(MonoSingletonAuto<ProfileManager>.Instance.DEPRECATEDClientData());
        }

        foreach (KeyValuePair<string, IClientDataSerializer> serializerPair in tagToClientSerializeInterfaceMap)
        {
            serializerPair.Value.DeserializeClientData();
        }

        // Cleared so that later tag lookups cannot read stale data.
        decodedClientData = String.Empty;
    }


    private void UpdateClientData()
    {
        if (doSerializeClientData)
        {
            // The returned string is not stored here; only the serializers' calls and the logging
            // take effect.
            SerializeClientData();
            doSerializeClientData = false;
        }
    }

    public void SerializeAndWriteClientData(ServerDataManager.ServerResponseDel del)
    {
        StartCoroutine(WriteClientData_Async(SerializeClientData(), del));
    }

    /// <summary>
    /// Chunks out the client data in 2k data to send each to ProfileManager.
    /// </summary>
    private System.Collections.IEnumerator WriteClientData_Async(string data, ServerDataManager.ServerResponseDel del)
    {
        int strLen = data.Length;
        int chunkSize = 2048;
        int cutStart = 0;
        List<string> strings = new List<string>();

        // Example: 5000 characters give chunks of 2048, 2048 and 904; an empty string gives no
        // chunks.
        while (strLen > 0)
        {
            if (strLen < chunkSize)
            {
                strings.Add(data.Substring(cutStart, strLen));
            }
            else
            {
                strings.Add(data.Substring(cutStart, chunkSize));
            }

            strLen -= chunkSize;
            cutStart += chunkSize;
        }

        //final string marks the end of the clientdata to build
        strings.Add(String.Empty);

        // The empty marker is sent as well, at the next index, so 5000 characters go out as
        // indexes 0 to 3.
        bool bGlobalError = false;

        for (int index = 0; index < strings.Count; ++index )
        {
            bool bComplete = false;
            bool bError = false;
            string write = URLEncodeClientData(strings[index]);

            //send it off to be recorded
            (MonoSingletonAuto<ProfileManager>.Instance).DEPRECATEDRequestSetClientData(index, write, (error) =>
                {
                    bError = error;
                    bComplete = true;
                });

            // Chunks are sent one at a time: the coroutine yields each frame until this index's
            // callback fires, and it stops at the first error so later chunks are not written.
            while (!bComplete)
            {
                yield return null;
            }

            if (bError)
            {
                bGlobalError = true;
                break;
            }
        }

        //all done 
        del(bGlobalError);
    }

    private string URLEncodeClientData(string data)
    {
        // URLDecodeClientData reverses exactly these two replacements; all other characters pass
        // through unchanged.
        data = data.Replace("\"", "%0x22");
        data = data.Replace("/", "%0x2f");
        return data;
    }

    private string URLDecodeClientData(string data)
    {
        data = data.Replace("%0x22", "\"");
        data = data.Replace("%0x2f", "/");
        return data;
    }

    private void ResolveTagTokens(string tag, out string open, out string close)
    {
        open = "<" + tag + ">";
        close = "</" + tag + ">";
    }

    private string ExtractJSONFromTag(string tag, string tagJSON)
    {
        if (tagJSON == null)
        {
            return null; 
        }

        string openTag;
        string closeTag;
        ResolveTagTokens(tag, out openTag, out closeTag);

        // IndexOf finds the first occurrence of each marker, so if a tag appears twice, only its
        // first section is returned.
        int open = tagJSON.IndexOf(openTag);
        int close = tagJSON.IndexOf(closeTag);

        //not found
        if (open == -1 || close == -1)
        {
            return null; 
        }

        int startIndex = open + openTag.Length;
        // Example: tag a in <a>{}</a> gives open 0, startIndex 3, close 5 and length 1, so
        // Substring(3, 2) returns {}.
        int length = (close - 1) - startIndex;
        string ClientDataJSON = tagJSON.Substring(startIndex, length + 1);

        return ClientDataJSON;
    }
}
