/*
 * Exchanges encrypted, signed messages with a meta server and keeps a local cache of server data
 * files. Callers queue JSON requests, and Update sends one at a time. Each request is
 * AES-encrypted and HMAC-MD5 signed into a URL query, and a coroutine waits for the reply and puts
 * it on a response queue. The same Update verifies, decrypts and decompresses each reply, then
 * passes its JSON lines to the request's delegates or to ProfileManager. Shared state includes the
 * in-flight URL that gates sending, the nonce counters, the current server error and key arrays
 * that Initialise must derive before any crypto call.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using UnityEngine;
using ZALVATIA;
using LitJson;

public class ServerDataManager : MonoSingletonAuto<ServerDataManager> {

    /// <summary>
    /// Receives true when the request failed and false when the server sent a finished line.
    /// </summary>
    public delegate void ServerResponseDel(bool Error);
    /// <summary>
    /// Gets the unpacked text of a data file and returns false to reject it, which fails the whole
    /// batch.
    /// </summary>
    public delegate bool ServerResponseDataFile (string data);
    /// <summary>
    /// Gets each generic JSON line of a response; returning false or throwing reports an error to
    /// the request's ServerResponseDel.
    /// </summary>
    public delegate bool ProfileResponseDel(JsonData dataLine);

    public enum MetaServers {
        None,

        GAELocalTesting,
        GAEInternalDevelopment,
        GAEExternalDemo,
        GAEExternalQA,
        GAEExternalProduction,
        GAEInternalLogin,

        GAEExternalStaging,

    }

    public enum MetaConnectivity {
        Undefined,
        Unreachable,
        Wrong,
        OK,
        InProgress,
    }

    /// <summary>
    /// An HMAC-MD5 tag is 16 bytes, so this is the size of the tag trailing each response, and also
    /// how many message bytes DoItToIt folds into each key byte.
    /// </summary>
    private const int hashLength = 16;

    public MetaServers metaServer;
    private string serverURL;
    /// <summary>
    /// One-shot fake error consumed by the next send attempt in DebugFakeServerError.
    /// </summary>
    private ServerErrorType DebugErrorToFake = ServerErrorType.None;
    private string DebugErrorMessage = string.Empty;


    /// <summary>
    /// cardMessage holds the request's JSON before the nonce is patched in and before encryption;
    /// quick asks for the nonce counters to be stepped back once the response is handled.
    /// </summary>
    public class MetaRequest {
        public string cardMessage;
        public string type;
        public bool quick;
        public ServerResponseDel handler;
        public ProfileResponseDel handler2;

        public MetaRequest(string type, string message, bool quick, ServerResponseDel del, ProfileResponseDel del2) {
            cardMessage = message;
            this.type = type;
            this.quick = quick;
            handler = del;
            handler2 = del2;
        }
    }

    /// <summary>
    /// cardMessage is the raw reply body; it is null or empty when the network call failed or was
    /// skipped, which the response loop treats as a network error.
    /// </summary>
    public class MetaResponse {
        public byte[] cardMessage;
        public bool quick;
        public ServerResponseDel handler;
        public ProfileResponseDel handler2;

        public MetaResponse(byte[] message, bool quick, ServerResponseDel del, ProfileResponseDel del2) {
            cardMessage = message;
            this.quick = quick;
            handler = del;
            handler2 = del2;
        }
    }

    /// <summary>
    /// The constructor reads the local encrypted copy at once, so hash is the MD5 hex of the stored
    /// compressed bytes, or empty when no readable copy exists; serverHash is filled later by
    /// RegisterDataHashes.
    /// </summary>
    public class ServerDataFile {
        public string fileName;
        public string hash;
        public string serverHash;
        public byte[] loadedData;
        public ServerResponseDataFile del;
        public bool processed;

        public ServerDataFile(string fileName, ServerResponseDataFile del) {
            this.fileName = fileName;
            this.del = del;
            processed = false;
            MonoSingletonAuto<ServerDataManager>.Instance.LoadDataFile(fileName, out hash, out loadedData);
        }
    }


    /// <summary>
    /// Both queues are locked on access because responses are added from the send coroutine and
    /// drained in Update.
    /// </summary>
    private List<MetaRequest> requestQueue;
    private List<MetaResponse> responseQueue;

    #region FetchAndSaveDataFiles
    /// <summary>
    /// Completion callback for the current batch, called with true on failure or false once every
    /// file is handled.
    /// </summary>
    private ServerResponseDel dataFileEmptyDel;
    private List<ServerDataFile> pendingDataFileQueue;
    private List<ServerDataFile> dataFileQueue;
    private int requestedDataFiles = 0;
    private int loadedDataFiles = 0;
    /// <summary>
    /// Incremented by each RequestAllDataFiles call, including calls with nothing to fetch.
    /// </summary>
    private int dataFileStage = 0;

    /// <summary>
    /// Expects a flat array of name and hash pairs with an even length, since data[i + 1] is read.
    /// For example, ["a","h1","b","h2"] sets serverHash "h1" on the queued file "a" and "h2" on
    /// "b"; names not in dataFileQueue are ignored.
    /// </summary>
    public void RegisterDataHashes(string[] data) {
        for (int i = 0; i < data.Length; i += 2) {
            foreach (var v in dataFileQueue) {
                if (v.fileName == data[i]) {
                    v.serverHash = data[i + 1];
                }
            }
        }
    }

    public void ClearFileCounters() {
        requestedDataFiles = 0;
        loadedDataFiles = 0;
        dataFileStage = 0;
    }

    public int RequestedDataFiles() {
        return requestedDataFiles;
    }

    public int LoadedDataFiles() {
        return loadedDataFiles;
    }

    public int DataFileStage() {
        return dataFileStage;
    }

    /// <summary>
    /// The local copy is loaded here, at request time, and the file waits in the pending list until
    /// RequestAllDataFiles starts a batch.
    /// </summary>
    public void RequestDataFile (string fileName, ServerResponseDataFile del) {
        if (pendingDataFileQueue == null) {
            pendingDataFileQueue = new List<ServerDataFile>();
        }

        pendingDataFileQueue.Add(new ServerDataFile(fileName, del));
        requestedDataFiles++;
    }

    /// <summary>
    /// With nothing pending, del(false) runs synchronously. Otherwise the pending files are copied
    /// into dataFileQueue and the pending list is cleared, so later requests join the next batch. A
    /// DataFilesHashes request is queued; its generic line registers the server hashes, and its
    /// success callback starts the file walk.
    /// </summary>
    public void RequestAllDataFiles (ServerResponseDel del) {
        dataFileStage++;

        if (pendingDataFileQueue == null || pendingDataFileQueue.Count == 0) {
            // nothing to update
            del(false);
            return;
        }

        // A copy, not the same list, because the pending list is cleared right after.
        dataFileQueue = new List<ServerDataFile>(pendingDataFileQueue);
        pendingDataFileQueue.Clear();
        dataFileEmptyDel = del;
        AddMessage("DataFilesHashes", new CardMessageEmpty(),
        (bool error) => { 
            if (error) {
                del(error);
            } else {
                HandleRequestUpdateDataFile(); }
        },
        (JsonData dataLine) => {
            var response = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
            RegisterDataHashes(response.Strs);
            return true; }
        );
    }

    private ServerDataFile FindDataFile(string name) {
        foreach (var v in dataFileQueue) {
            if (v.fileName == name) {
                return v;
            }
        }

        return null;
    }

    /// <summary>
    /// Walks the batch in order and is re-entered after each download finishes. A file whose local
    /// hash matches the server hash is unpacked and handed to its delegate at once. A mismatch
    /// queues a DataFileRequest and returns, and that request's success callback calls this method
    /// again. The processed flag stops the resumed walk from repeating earlier files. Reaching the
    /// end without a download completes the batch with false.
    /// </summary>
    private void HandleRequestUpdateDataFile() {
        for (int i = 0; i < dataFileQueue.Count; i++) {
            ServerDataFile currentFile = dataFileQueue[i];
            if (currentFile.processed) {
                continue;
            }

            // Marked before handling so a failed or pending file is never retried in this batch.
            currentFile.processed = true;
            if (currentFile.hash == currentFile.serverHash) {
                byte[] data = currentFile.loadedData;
                byte[] unpackedData = null;
                LZ4Ash.Unpack(ref data, ref unpackedData);
                string text = System.Text.Encoding.UTF8.GetString(unpackedData);
                // A rejected local file ends the batch with an error and leaves later files
                // unprocessed.
                if (!currentFile.del(text)) {
                    SetServerError(ServerErrorType.MalformedData, "RequestDataFile delegate returned FALSE : " + currentFile.fileName);
                    dataFileEmptyDel(true);
                    return;
                }

                loadedDataFiles++;
            } else {
                AddMessage("DataFileRequest", new CardMessageMulti(currentFile.fileName),
                (bool error) => {
                    if (error) {
                        dataFileEmptyDel(error);
                    } else {
                        HandleRequestUpdateDataFile();
                    }
                },
                (JsonData dataLine) => {
                    return HandleDataFile(JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson()));
                }
                );
                // Only one download is in flight at a time; the walk continues from the callback
                // above.
                return;
            }
        }

        dataFileEmptyDel(false);
        return;
    }

    /// <summary>
    /// Strs[0] names the file and Strs[1] holds its Base85 text, which is decoded and LZ4-unpacked
    /// to UTF-8. An unknown name, a decode failure or a rejection by the delegate returns false,
    /// which the response loop reports as an error for this request.
    /// </summary>
    private bool HandleDataFile(CardMessageResponseGeneric message) {
        ServerDataFile file = FindDataFile(message.Strs[0]);

        if (file == null) {
            return false;
        }

        string text = string.Empty;
        byte[] data;
        try {
            string base85 = message.Strs[1];
            data = Base85Decode(base85);
            byte[] unpackedData = null;
            LZ4Ash.Unpack(ref data, ref unpackedData);
            text = System.Text.Encoding.UTF8.GetString(unpackedData);
        } catch (Exception) {
            return false;
        }
        loadedDataFiles++;
        if (!file.del(text)) {
            return false;
        }

        // save the data
        SaveDataFile(file.fileName, data);

        return true;
    }

    private void SaveDataFile(string fileName, byte[] data) {
        // Overwrites any previous copy, encrypted with the d1/d2 key and IV.
        string path = Application.persistentDataPath + "/" + fileName;
        File.WriteAllBytes(path, EncryptAes(data, d1, d2));
    }

    /// <summary>
    /// Any failure, such as a missing file, bad padding or a null result from DecryptAes, is
    /// swallowed and yields null data with an empty hash rather than an exception.
    /// </summary>
    private void LoadDataFile(string fileName, out string hash, out byte[] loadedData) {
        string path = Application.persistentDataPath + "/" + fileName;
        try {
            loadedData = DecryptAes(File.ReadAllBytes(path), d1, d2);
            hash = GetD5(loadedData);
        } catch (Exception) {
            loadedData = null;
            hash = string.Empty;
        }
    }

    /// <summary>
    /// Returns null, without throwing, when the data, key or IV is null or empty. RijndaelManaged
    /// defaults to 128-bit blocks and CBC, and PKCS7 pads to the next 16-byte boundary: 20 input
    /// bytes give 32 output bytes, and 32 give 48.
    /// </summary>
    public static byte[] EncryptAes(byte[] src, byte[] Key, byte[] IV) {
        if ((src == null) || (src.Length <= 0)) {
            return null;
        }

        if ((Key == null) || (Key.Length <= 0)) {
            return null;
        }

        if ((IV == null) || (IV.Length <= 0)) {
            return null;
        }

        byte[] outData = null;
        using (var algorithm = new RijndaelManaged()) {
            algorithm.Key = Key;
            algorithm.IV = IV;
            algorithm.Padding = PaddingMode.PKCS7;
            ICryptoTransform encalgorithm = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV);
            using (MemoryStream msEncrypt = new MemoryStream()) {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt,
                    encalgorithm,
                    CryptoStreamMode.Write)) {

                    using (BinaryWriter swEncrypt = new BinaryWriter(csEncrypt)) {
                        // WriteToStream to the stream.
                        swEncrypt.Write(src);
                    }
                    // Read only after the writer's using block has closed the crypto stream,
                    // because closing it flushes the final padded block; reading earlier would
                    // lose the last block.
                    outData = msEncrypt.ToArray();
                }
            }
        }
        return outData;
    }

    /// <summary>
    /// Same null rules as EncryptAes. A wrong key or corrupt data makes the padding check throw
    /// CryptographicException, which each caller here catches.
    /// </summary>
    public static byte[] DecryptAes(byte[] src, byte[] Key, byte[] IV) {
        if ((src == null) || (src.Length <= 0)) {
            return null;
        }

        if ((Key == null) || (Key.Length <= 0)) {
            return null;
        }

        if ((IV == null) || (IV.Length <= 0)) {
            return null;
        }

        byte[] decipher = null;
        // Create an RijndaelManaged object with the specified key and IV.
        using (var algorithm = new RijndaelManaged()) {
            algorithm.Key = Key;
            algorithm.IV = IV;
            algorithm.Padding = PaddingMode.PKCS7;
            ICryptoTransform decalgorithm = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV);

            using (MemoryStream msDecrypt = new MemoryStream(src)) {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt,
                    decalgorithm,
                    CryptoStreamMode.Read)) {
                    using (BinaryReader srDecrypt = new BinaryReader(csDecrypt)) {
                        decipher = ReadAllBytes(srDecrypt);
                    }
                }
            }
        }

        return decipher;
    }

    #endregion

    /// <summary>
    /// Must run before anything is queued or encrypted. It creates both queues, schedules a
    /// connectivity probe for the next Update and derives the HMAC key (d0), the file key and IV
    /// (d1/d2) and the message key and IV (d3/d4). serverURL and uIDPath are set only by SetServer.
    /// </summary>
    public void Initialise() {
        requestQueue = new List<MetaRequest>();
        responseQueue = new List<MetaResponse>();
        RetryConnectivity();

        // create hashers
        MonoSingletonAuto<ServerDataManager>.Instance.CreateD0();
        MonoSingletonAuto<ServerDataManager>.Instance.CreateD1D2();
        MonoSingletonAuto<ServerDataManager>.Instance.CreateD3D4();
        BuildErrorMaps();
        ClearServerError();
    }

    private void ReleaseRequestQueue() {

    }

    /// <summary>
    /// Called each frame. At most one request is in flight, and handling any response clears
    /// iRequestURL so the next request can go.
    /// </summary>
    public void Update() {
        TestConnectivity();
        SendMessageQueue();
        if (HandleReceivedMessages() > 0) {
            iRequestURL = string.Empty;
        }
    }

    private void SendMessageQueue() {
        // A non-empty iRequestURL means a request is in flight; at most one request is removed per
        // call.
        if (iRequestURL != string.Empty) {
            return;
        }

        lock (requestQueue) {
            if (requestQueue.Count > 0) {
                MetaRequest currMesssage = requestQueue[0];
                requestQueue.RemoveAt(0); // here for now.
                SendRequest(currMesssage);
            }
        }
    }

    public int DebugQueueSize() {
        return requestQueue.Count();
    }


    /// <summary>
    /// The URL comes from the environment variable or a fixed default, and the UID tag is fixed, so
    /// only metaServer depends on s.
    /// </summary>
    public void SetServer(MetaServers s) {
        metaServer = s;
        string uIDTag = "";
        serverURL = Environment.GetEnvironmentVariable("AGB_META_SERVER") ?? "https://meta-server.example/";
        uIDTag = "GAEExternalProduction5";
        uIDPath = Application.persistentDataPath + "/HeistGo_" + uIDTag + "_UID.json";
    }

    private string uIDPath;

    /// <summary>
    /// Expects JSON of the form {"u":..,"s":..}. A missing or unreadable file, or missing keys,
    /// yields empty IDs instead of an exception.
    /// </summary>
    public void LoadUID(out MetaID outUID, out MetaID outSecret) {
        try {
            if (File.Exists(uIDPath)) {
                string fileText = File.ReadAllText(uIDPath);
                JsonData jdata = JsonMapper.ToObject(fileText);
                outUID = (MetaID)(string) jdata["u"];
                outSecret = (MetaID)(string) jdata["s"];
                return;
            }
        }
        catch (System.Exception) {
        }
        outUID = (MetaID)string.Empty;
        outSecret = (MetaID)string.Empty;
    }

    public void SaveUID(MetaID profileID, MetaID profileSecret) {
        // Doubled braces are literal braces in string.Format, giving {"u":"id","s":"secret"}.
        string fileText = string.Format("{{\"u\":\"{0}\",\"s\":\"{1}\"}}", profileID, profileSecret);
        File.WriteAllText(uIDPath, fileText);
    }

    #region HMAC
    // ******************** HMAC ***********************
    // have to include this so that we can hide the encryption keys in the binary
    // in case somebody wants to run strings on the file and see the encryption key


    //keys
    byte[] d0;
    byte[] d1;
    byte[] d2;
    byte[] d3;
    byte[] d4;

    private string bankMessage = "You know what it's like, you're raiding a bank when you suddenly realise you've left your spare ammo on the kitchen counter... You've just got to make those bullets count! Complete the mission with the number of bullets you have. Run out of bullets and you fail the mission.";

    /// <summary>
    /// DoItToIt always starts from new zeroed arrays and a constant text, so the derived keys are
    /// the same on every run. That is what lets files saved in one session decrypt in the next, and
    /// editing bankMessage changes every key.
    /// </summary>
    public void CreateD1D2 () {
        d1 = new byte[32]; // key placeholder
        d2 = new byte[16]; // key placeholder

        DoItToIt(d1);
        DoItToIt(d2);
    }

    public void CreateD3D4() {
        d3 = new byte[32]; // key placeholder
        d4 = new byte[16]; // key placeholder
        DoItToIt(d3);
        DoItToIt(d4);
    }

    public void CreateD0() {
        d0 = new byte[16]; // key placeholder
        DoItToIt(d0);
    }

    /// <summary>
    /// For each byte i, XORs into it the hashLength consecutive text bytes starting at index
    /// (current byte value + i), with the index masked by 0xff so it stays below 256.
    /// </summary>
    private void DoItToIt(byte[] id0) {
        byte[] str = System.Text.Encoding.ASCII.GetBytes(bankMessage);
        for (int i = 0; i < id0.Length; i++) {
            int pIndex = (int)id0[i];

            for (int x = pIndex + i; x < pIndex + i + hashLength; x++) {
                id0[i] ^= str[x & 0xff];
            }
        }
    }

    /// <summary>
    /// HMAC-MD5 with d0 gives 16 bytes; it signs outgoing ciphertext and checks the tag on replies.
    /// </summary>
    public byte[] CalculateD0(byte[] input) {
        var hmac = new HMACMD5(d0);
        byte[] hCode = hmac.ComputeHash(input);
        return hCode;
    }

    /// <summary>
    /// SequenceEqual needs the same length and the same bytes in order.
    /// </summary>
    public bool TestD0(byte[] input, byte[] ed0) {
        return CalculateD0(input).SequenceEqual(ed0);
    }

    /// <summary>
    /// Lowercase hex with two characters per byte, so 16 MD5 bytes give 32 characters; byte 0x0A
    /// becomes "0a".
    /// </summary>
    static string GetD5(byte[] bytes) {
        // Use input bytes to calculate MD5 hash
        using (MD5 md5 = System.Security.Cryptography.MD5.Create()) {
            byte[] hashBytes = md5.ComputeHash(bytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++) {
                sb.Append(hashBytes[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
    #endregion HMAC



    #region Compression
    public static string Base85Encode(byte[] inputBytes) {
        var inputString = System.Text.Encoding.ASCII.GetString(Base85.Encode(inputBytes));
        return inputString;
    }

    public static byte[] Base85Decode(string inputString) {
        byte[] outputBytes = Base85.Decode(System.Text.Encoding.ASCII.GetBytes(inputString));
        return outputBytes;
    }

    public static byte[] Compress(byte[] input) {
        byte[] compressed = null;
        ZALVATIA.LZ4Ash.Pack(ref input, ref compressed);
        return compressed;
    }

    /// <summary>
    /// ASCII encoding turns any non-ASCII character into '?' before compressing.
    /// </summary>
    public static byte[] Compress(string inputStr) {
        return Compress(System.Text.Encoding.ASCII.GetBytes(inputStr));
    }

    static byte[] Decompress(byte[] input) {
        byte[] decompressed = null;
        LZ4Ash.Unpack(ref input, ref decompressed);
        return decompressed;
    }

    /// <summary>
    /// Decodes as ASCII, unlike the data-file path, which decodes unpacked bytes as UTF-8.
    /// </summary>
    public static string DecompressToSting(byte[] input) {
        return System.Text.Encoding.ASCII.GetString(Decompress(input));

    }
    #endregion Compression

    /// <summary>
    /// Seconds to wait for a reply: 70 for PurchaseValidateApple, 30 for every other type.
    /// </summary>
    private double RequestTimeout(MetaRequest iMetaRequest) {
        switch (iMetaRequest.type) {
        case "PurchaseValidateApple":
            return 70d;
        }
        return 30d;
    }
       

    /// <summary>
    /// If a server error is already set, or a debug fake fires, no network call is made and a null
    /// body is queued. Otherwise the coroutine polls each frame until the download is done or the
    /// timeout passes. A timeout, a WWW error or an empty body sets NetworkError. The response is
    /// queued on every path, so the handler always runs and Update clears iRequestURL.
    /// </summary>
    private IEnumerator iSendRequest(MetaRequest iMetaRequest) {
        
        byte[] responseMessage = null;

        if (serverErrorType == ServerErrorType.None && !DebugFakeServerError()) {
            WWW www = new WWW(iRequestURL);
            DateTime startTime = DateTime.Now;
            double Timeout = RequestTimeout(iMetaRequest);
            while (!www.isDone) {
                if (DateTime.Now.Subtract(startTime).TotalSeconds > Timeout) {
                    break;
                }
                yield return null;

            }
            string wwwError = String.Empty;
            bool hasError = false;
            if (www.error != null) {
                wwwError = www.error;
            }

            if (!www.isDone || wwwError != string.Empty) {
                hasError = true;
            } else {
                responseMessage = www.bytes;
                if (responseMessage.Length == 0) {
                    hasError = true;
                }
            }

            string errorText = www.error;

            if (hasError) {
                SetServerError(ServerErrorType.NetworkError, "Network error:" + errorText);
            }
        }

        AddResponse(responseMessage, iMetaRequest.quick, iMetaRequest.handler, iMetaRequest.handler2);
    }

    /// <summary>
    /// Swaps '+' and '/' for '-' and '_' but keeps '=' padding, which EscapeURL then
    /// percent-encodes.
    /// </summary>
    private string Base64Convert(byte[] data) {
        return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// Order matters: the nonce is patched into the JSON, the UTF-8 bytes are encrypted with d3/d4,
    /// and the HMAC is taken over the ciphertext, not the plaintext. Both go base64url-escaped into
    /// the Q and H parameters. iRequestURL is set before the coroutine starts so SendMessageQueue
    /// sends nothing else meanwhile.
    /// </summary>
    private void SendRequest(MetaRequest message) {
        string messageS = PatchNonce(message.cardMessage);
        byte[] encryptedMessage = EncryptAes(Encoding.UTF8.GetBytes(messageS), d3, d4);
        string hmacString = WWW.EscapeURL(Base64Convert( CalculateD0(encryptedMessage)) );
        string encryptedMsgString = WWW.EscapeURL(Base64Convert(encryptedMessage));
        string query = serverURL + message.type + "/?Q=" + encryptedMsgString + "&H=" + hmacString;
        iRequestURL = query;
        StartCoroutine(MonoSingletonAuto<ServerDataManager>.Instance.iSendRequest(message));
    }

    /// <summary>
    /// Sends the path unencrypted and blocks the caller, polling every 100 ms for up to 51 polls,
    /// about 5 seconds; the reply is never read.
    /// </summary>
    public void SendRawMessage(string message) {
        string query = serverURL + message;
        WWW www = new WWW(query);
        int waitCounter = 0;
        while (!www.isDone) {
            System.Threading.Thread.Sleep(100);
            waitCounter++;
            if (waitCounter > 50) {
                return;
            }
        }
    }

    /// <summary>
    /// The request is serialized now, so later changes to cm are not sent. lastRequestType records
    /// the most recently queued type, which may not have been sent yet.
    /// </summary>
    public void AddMessage(string type, CardMessageRequest cm, ServerResponseDel del, 
        ProfileResponseDel del2 = null) {
        string cm2 = JsonMapper.ToJson(cm);

        lock (requestQueue) {
            requestQueue.Add(new MetaRequest(type, cm2, false, del, del2));
            lastRequestType = type;
        }
        ReleaseRequestQueue();
    }

    /// <summary>
    /// Same as AddMessage, but marks the request quick so both nonce counters step back after its
    /// response.
    /// </summary>
    public void AddMessageQuick(string type, CardMessageRequest cm, ServerResponseDel del, ProfileResponseDel del2 = null) {
        string cm2 = JsonMapper.ToJson(cm);
        lock (requestQueue) {
            requestQueue.Add(new MetaRequest(type, cm2, true, del, del2));
            lastRequestType = type;
        }
        ReleaseRequestQueue();
    }

    private string iRequestURL = string.Empty;

    public bool RequestCleared() {
        if (iRequestURL == string.Empty) {
            return true;
        }
        return false;
    }

    public string lastRequestType = string.Empty;

    /// <summary>
    /// Drains the response queue and returns how many responses it took, which Update uses to clear
    /// the in-flight URL. The lock is held only while dequeuing, so handlers run outside it.
    /// </summary>
    private int HandleReceivedMessages() {
        int ret = 0;
        while (true) {
            MetaResponse currMessage;
            lock (responseQueue) {
                if (responseQueue.Count == 0) {
                    return ret;
                }

                currMessage = responseQueue[0];
                responseQueue.RemoveAt(0); // here for now.
            }

            ret++;
            byte[] cardMessage = currMessage.cardMessage;
            // No server error is set here; iSendRequest has already set one for real network
            // failures.
            if (cardMessage == null || cardMessage.Length == 0) {
                HandleNetworkError(currMessage.handler);
                continue;
            }
            string responseJSON = string.Empty;
            JsonData wrapperData = null;
            try {
                // A reply is ciphertext followed by a 16-byte tag: for 48 bytes, bytes 0 to 31 are
                // ciphertext and 32 to 47 the tag. A reply shorter than 16 bytes makes the length
                // negative, and the exception reaches the catch below.
                byte[] h0 = new byte[hashLength];
                byte[] ed = new byte[cardMessage.Length - hashLength];
                Array.Copy(cardMessage, cardMessage.Length - hashLength, h0, 0, hashLength);
                Array.Copy(cardMessage, 0, ed, 0, ed.Length);

                // The tag is checked before decryption, so tampered or foreign data never reaches
                // DecryptAes.
                if (!TestD0(ed, h0)) {
                    throw new UnauthorizedAccessException("HMACs do not match");
                }

                byte[] dcard = DecryptAes(ed, d3, d4);
                responseJSON = DecompressToSting(dcard);
                wrapperData = JsonMapper.ToObject(responseJSON);

                if (wrapperData.Count < 0) {
                    throw new System.InvalidOperationException("No data in response");
                }

            } catch (Exception ex) {
                HandleResponseError(currMessage.handler, "Malformed Response : " + responseJSON + "\n" + ex.ToString());
                return ret;
            }

            int cid = -1;
            bool responseFinished = false;
            // Each line's CID selects its handling. Generic lines go to handler2, error lines
            // report their Base85 UTF-8 text, and other CIDs go to ProfileManager. A finished line
            // only sets a flag, so the OK callback runs after every line; a reply with both an
            // error line and a finished line calls the handler with true and then with false.
            for (int i = 0; i < wrapperData.Count; i++) {
                try {
                    JsonData jsonCard = wrapperData[i];
                    CardMessageResponseID responceCard = (CardMessageResponseID)((int)jsonCard["CID"]);
                    cid = (int)responceCard;
                    switch (responceCard) {
                    case CardMessageResponseID.ResponseFinished:
                        responseFinished = true;
                        break;
                    case CardMessageResponseID.ResponseError:
                        string responseStr = System.Text.Encoding.UTF8.GetString(Base85Decode((string)jsonCard["Str"]));
                        HandleResponseError(currMessage.handler, responseStr);
                        break;
                    case CardMessageResponseID.ResponseGeneric:
                        if (currMessage.handler2 != null) {
                            try {
                                if (!currMessage.handler2(jsonCard)) {
                                    HandleResponseError(currMessage.handler, "Generic handler returned false");
                                }
                            } catch (Exception ex1) {
                                HandleResponseError(currMessage.handler, "Malformed Generic Data Line : " + ex1.ToString());
                            }
                        }
                        break;
                    default:
                        MonoSingletonAuto<ProfileManager>.Instance.HandleMessages (jsonCard);
                        break;
                    }
                } catch (Exception ex0) {
                    HandleResponseError(currMessage.handler, "Malformed Data Line " + cid + " : " + ex0.ToString());
                    return ret;
                }
            }

            if (responseFinished) {
                HandleResponseOK(currMessage.handler);
            }

            // A quick request's nonce was consumed on send and is handed back here, for both
            // directions.
            if (currMessage.quick) {
                IgnoreNonce();
            }
        }
    }

    public void AddResponse(byte[] cardMessage, bool quick, ServerResponseDel del, ProfileResponseDel del2) {
        lock (responseQueue) {
            responseQueue.Add(new MetaResponse(cardMessage, quick, del, del2));
        }
    }

    #region ServerErrorHandling
    /// <summary>
    /// A two-way map between server error text and types. Dictionary.Add throws on a repeat, so
    /// each text and each type may be registered only once.
    /// </summary>
    private Dictionary<string, ServerErrorType> ErrorStringToType;
    private Dictionary<ServerErrorType, string> ErrorTypeToString;

    public enum ServerErrorType {
        None,
        NetworkError,
        ServerRefused,
        TimeOut,
        UserCancel,
        MultipleActiveLogIns,
        ForcedUpdate,
        MalformedData,
        ServerMaintenance,
        KickedFromCartel,
        DataUpdate,
        ProfileError4,
        ProfileError5,
        ProfileError7,
        AppStoreError,
        ChatRoomDeleted,
        ProfileBlocked,
        DeviceUnsupported,
        NoConnection,
        Portal,
    }



    private void BuildErrorMap(string message, ServerErrorType error) {
        ErrorStringToType.Add(message, error);
        ErrorTypeToString.Add(error, message);
    }

    private void BuildErrorMaps() {
        ErrorStringToType = new Dictionary<string, ServerErrorType>();
        ErrorTypeToString = new Dictionary<ServerErrorType, string>();

        BuildErrorMap("Already logged in", ServerErrorType.MultipleActiveLogIns);
        BuildErrorMap("Retry timeout", ServerErrorType.TimeOut);
        BuildErrorMap("Network error", ServerErrorType.NetworkError);
        BuildErrorMap("Forced update", ServerErrorType.ForcedUpdate);
        BuildErrorMap("Data update", ServerErrorType.DataUpdate);
        BuildErrorMap("Server maintenance", ServerErrorType.ServerMaintenance);
        BuildErrorMap("Malformed data", ServerErrorType.MalformedData);
        BuildErrorMap("Kicked from cartel", ServerErrorType.KickedFromCartel);
        BuildErrorMap("ProfileError4", ServerErrorType.ProfileError4);
        BuildErrorMap("ProfileError5", ServerErrorType.ProfileError5);
        BuildErrorMap("ProfileError7", ServerErrorType.ProfileError7);
        BuildErrorMap("AppStoreError", ServerErrorType.AppStoreError);
        BuildErrorMap("Room deleted", ServerErrorType.ChatRoomDeleted);
        BuildErrorMap("Profile blocked", ServerErrorType.ProfileBlocked);
        BuildErrorMap("Device unsupported", ServerErrorType.DeviceUnsupported);
        BuildErrorMap("Server refused", ServerErrorType.ServerRefused);
        BuildErrorMap("No connection", ServerErrorType.NoConnection);
        BuildErrorMap("Possible portal", ServerErrorType.Portal);

    }

    private string serverErrorResponse = string.Empty;
    private ServerErrorType serverErrorType = ServerErrorType.None;

    /// <summary>
    /// Any type other than None makes iSendRequest skip the network for every later request until
    /// ClearServerError runs.
    /// </summary>
    public void SetServerError(ServerErrorType type, string message) {
        serverErrorType = type;
        serverErrorResponse = message;
    }

    public void ClearServerError() {
        serverErrorType = ServerErrorType.None;
        serverErrorResponse = string.Empty;
    }

    public void DebugSetFakeServerError(ServerErrorType errorType, string errorMsg = "") {
        DebugErrorToFake = errorType;
        DebugErrorMessage = errorMsg;
    }

    /// <summary>
    /// One-shot: the fake is cleared as soon as it is applied, giving a message like "Server
    /// maintenance:extra". MapTypeToErrorMessage throws for types missing from BuildErrorMaps, such
    /// as None or UserCancel.
    /// </summary>
    public bool DebugFakeServerError() {
        if (DebugErrorToFake != ServerErrorType.None) {

            if (DebugErrorMessage == string.Empty) {
                SetServerError(DebugErrorToFake, MapTypeToErrorMessage(DebugErrorToFake));
            } else {
                SetServerError(DebugErrorToFake, MapTypeToErrorMessage(DebugErrorToFake) + ":" + DebugErrorMessage);
            }
            DebugErrorToFake = ServerErrorType.None;
            DebugErrorMessage = string.Empty;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Text with no mapping is treated as ServerRefused.
    /// </summary>
    private ServerErrorType MapErrorMessageToType(string message) {
        if (ErrorStringToType.ContainsKey(message)) {
            return ErrorStringToType[message];
        }
        return ServerErrorType.ServerRefused;
    }

    private string MapTypeToErrorMessage(ServerErrorType errType) {
        return ErrorTypeToString[errType];
    }

    /// <summary>
    /// The text before the first ':' picks the type, so "Server maintenance:back soon" maps to
    /// ServerMaintenance while the whole string is stored. The handler gets true. For AppStoreError
    /// and ChatRoomDeleted, the send nonce steps back and the error is cleared, so later requests
    /// still go out; other errors stay set and block sending.
    /// </summary>
    private void HandleResponseError(ServerResponseDel del, string message) {

        string[] messageParts = message.Split(new Char[] { ':' });
        ServerErrorType err = MapErrorMessageToType(messageParts[0]);
        SetServerError(err, message);
        HandleClientError(del);
        switch (err) {
        case ServerErrorType.AppStoreError:  // only if rollback is possible
        case ServerErrorType.ChatRoomDeleted:
            RollBackNonce();
            ClearServerError();
            break;
        }
    }

    private void HandleNetworkError(ServerResponseDel del) {
        HandleClientError(del);
    }

    /// <summary>
    /// A null delegate is ignored, so requests queued without a callback fail silently.
    /// </summary>
    private void HandleClientError(ServerResponseDel del) {
        if (del == null) {
            return;
        }
        del(true);
    }

    private void HandleResponseOK(ServerResponseDel del) {
        if (del == null) {
            return;
        }
        del(false);
    }

    public ServerErrorType GetErrorType() {
        return serverErrorType;
    }

    public string GetErrorString() {
        return serverErrorResponse;
    }
    #endregion ServerErrorHandling

    public MetaConnectivity metaConnectivity = MetaConnectivity.Undefined;
    /// <summary>
    /// Starts 30 seconds in the past so the first Update launches a probe almost at once;
    /// RetryConnectivity resets it the same way.
    /// </summary>
    private DateTime testConnectivityTimer = DateTime.UtcNow.AddSeconds(-30);

    /// <summary>
    /// Sends a GET to TC with a random P value, so each probe URL differs. The exact expected body
    /// gives OK, any other body gives Wrong, and a timeout after 30 seconds, an error or a null
    /// body gives Unreachable.
    /// </summary>
    private IEnumerator iTestConnectivity() {
        metaConnectivity = MetaConnectivity.InProgress;
        DateTime startTime = DateTime.Now;
        WWW www = new WWW(serverURL + "TC/?P=" + UnityEngine.Random.Range(0, System.Int32.MaxValue).ToString());
        while (!www.isDone) {

            if (DateTime.Now.Subtract(startTime).TotalSeconds > 30) {
                break;
            }
            yield return null;
        }
        bool hasError = false;
        if (!www.isDone) {
            hasError = true;
        }

        if (!string.IsNullOrEmpty(www.error)) {
            hasError = true;
        }

        if (!hasError && www.text == null) {
            hasError = true;
        }


        if (!hasError) {
            if (www.text == "AJ:31.8.13") {
                metaConnectivity = MetaConnectivity.OK;
            } else {
                metaConnectivity = MetaConnectivity.Wrong;
            }
        } else {
            metaConnectivity = MetaConnectivity.Unreachable;
        }
    }
    
    public void RetryConnectivity() {
        metaConnectivity = MetaConnectivity.Undefined;
        testConnectivityTimer = DateTime.UtcNow.AddSeconds(-30);
    }

    private void TestConnectivity() {
        // Starts a new probe every 30 seconds whether or not the previous probe has finished.
        if ((DateTime.UtcNow - testConnectivityTimer).TotalSeconds > 30) {
            testConnectivityTimer = DateTime.UtcNow;
            StartCoroutine(MonoSingletonAuto<ServerDataManager>.Instance.iTestConnectivity());
        }
    }

    //**********************  Nonce  ***********************

    private int sndMsgNonce = 0;
    /// <summary>
    /// Counts replies expected from the server; CheckRecMsgNonce advances it.
    /// </summary>
    private int recMsgNonce = 0;

    /// <summary>
    /// With sndMsgNonce 5, the text "nonce":2147483647 (int.MaxValue) becomes "nonce":5 and the
    /// counter becomes 6. The match needs that exact text with no space after the colon, and the
    /// counter advances even when nothing matches.
    /// </summary>
    public string PatchNonce(string msg) {
        string nonce = "\"nonce\":" + sndMsgNonce;
        sndMsgNonce++;
        return msg.Replace("\"nonce\":2147483647", nonce);
    }

    /// <summary>
    /// Increments before comparing, so after SetMsgNonce(10) the next message must carry 11; a
    /// mismatch still uses up the increment.
    /// </summary>
    public bool CheckRecMsgNonce(int msgNonce) {
        recMsgNonce++;
        if (msgNonce != recMsgNonce) {
            return false;
        }
        return true;
    }

    public void SetMsgNonce(int value) {
        sndMsgNonce = value;
        recMsgNonce = sndMsgNonce;
    }

    /// <summary>
    /// Lets the next request reuse the nonce of a request the server rejected.
    /// </summary>
    public void RollBackNonce() {
        sndMsgNonce--;
    }

    public void IgnoreNonce() {
        sndMsgNonce--;
        recMsgNonce--;
    }


    /// <summary>
    /// Reads in 4096-byte chunks until Read returns 0, then returns everything gathered.
    /// </summary>
    public static byte[] ReadAllBytes(BinaryReader reader) {
        const int bufferSize = 4096;
        using (var ms = new MemoryStream()) {
            byte[] buffer = new byte[bufferSize];
            int count;
            while ((count = reader.Read(buffer, 0, buffer.Length)) != 0)
                ms.Write(buffer, 0, count);
            return ms.ToArray();
        }
    }


    /// <summary>
    /// Decimal values, each followed by a space: {1, 255} gives "1 255 ".
    /// </summary>
    public static string GetArrayString(byte[] input) {
        string ret = string.Empty;
        foreach (var v in input) {
            ret += v.ToString() + " ";
        }
        return ret;
    }
}
