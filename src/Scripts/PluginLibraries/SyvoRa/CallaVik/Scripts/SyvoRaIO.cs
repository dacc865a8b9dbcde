using System.Collections.Generic;
using UnityEngine;

namespace CallaVik.Library
{
	// The SyvoRa service is not reachable from this build: every message is kept (and logged) as it would have been sent,
	// and a request that waits for a reply is answered with an error.
	public sealed class SyvoRaIO
	{
		public enum ServiceType
		{
			Analytics,
			Mission,
			MissionComplete
		}

		public delegate void ResultDelegate(ServiceType aType, string aService, string aContent, IDictionary<string, object> aResult);

		public sealed class Message
		{
			public ServiceType Type;
			public string Service;
			public string BatchService;
			public Dictionary<string, object> Data;
		}

		static readonly Dictionary<string, string> batchServices = new Dictionary<string, string>();

		readonly List<Message> sent = new List<Message>();

		public List<Message> Sent
		{
			get { return sent; }
		}

		// Messages to aService travel in batches through aBatchService.
		public static void AddBatch(string aService, string aBatchService)
		{
			batchServices[aService] = aBatchService;
		}

		public void Send(ServiceType aType, string aService, Dictionary<string, object> aData)
		{
			Keep(aType, aService, aData);
		}

		public void SendJson(string aService, Dictionary<string, object> aData, ResultDelegate aCallback)
		{
			Keep(ServiceType.Mission, aService, aData);
			Dictionary<string, object> result = new Dictionary<string, object>();
			result["error"] = "SyvoRa service not reachable";
			aCallback(ServiceType.Mission, aService, string.Empty, result);
		}

		void Keep(ServiceType aType, string aService, Dictionary<string, object> aData)
		{
			Message message = new Message();
			message.Type = aType;
			message.Service = aService;
			batchServices.TryGetValue(aService, out message.BatchService);
			message.Data = aData;
			sent.Add(message);
			Debug.Log("SyvoRa: " + aType + " " + aService);
		}
	}
}
