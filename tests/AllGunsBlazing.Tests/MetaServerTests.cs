using System.Collections;
using UnityEngine;
using Xunit;

public class MetaServerTests : EngineTest
{
	static ServerDataManager Server()
	{
		string url = TestMetaServer.Url;
		ServerDataManager server = MonoSingletonAuto<ServerDataManager>.Instance;
		server.Initialise();
		server.SetServer(ServerDataManager.MetaServers.GAEExternalProduction);
		return server;
	}

	[Fact]
	public void FreshClientLogsInLoadsDataFilesAndReadsItsProfile()
	{
		Assert.NotNull(TestMetaServer.Url);
		ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;
		profile.StartCoroutine(profile.WaitForInit());

		Assert.True(RunUntil(() => profile.logInStatus == ProfileManager.LogInStatus.Complete));
		Assert.Equal(ServerDataManager.ServerErrorType.None, MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType());
		Assert.True(profile.GetUID().Valid());
		Assert.NotNull(MetaConstsManager.metaConsts);
		// the new profile's starting commodities (the server's Data/Server/NewProfile.json)
		Assert.Equal(1000, profile.Cash());
		Assert.Equal(50, profile.Gold());

		MetaID uid, secret;
		MonoSingletonAuto<ServerDataManager>.Instance.LoadUID(out uid, out secret);
		Assert.Equal((string)profile.GetUID(), (string)uid);
	}

	[Fact]
	public void ServerErrorReachesTheRequestsHandlerAsAnError()
	{
		ServerDataManager server = Server();
		bool? error = null;
		server.AddMessage("DataFileRequest", new CardMessageMulti("NoSuchFile.JSON"), delegate(bool e) { error = e; });

		Assert.True(RunUntil(() => error.HasValue));
		Assert.True(error.Value);
		Assert.Equal(ServerDataManager.ServerErrorType.DataUpdate, server.GetErrorType());
	}

	[Fact]
	public void ReplyWhoseHmacDoesNotMatchIsRefused()
	{
		ServerDataManager server = Server();
		bool? error = null;
		server.AddResponse(new byte[64], false, delegate(bool e) { error = e; }, null);
		RunFrames(1);

		Assert.True(error.Value);
		Assert.Contains("HMACs do not match", server.GetErrorString());
	}
}
