/*
 * Runs the service loop against the agent singleton and checks the service state and the setup
 * path and version lookups that go through the agent's setup server. The int at 36 of the service
 * holds its state, and the setup server pointer is read from offset 32 of the agent.
 */
using System.Threading;
using Xunit;

public unsafe class ServiceTests
{
    static int State(CNTService* service) => *(int*)&((byte*)service)[36];

    [Fact]
    public void ServiceRunsAndStops()
    {
        // The service name string is built at the start of the service object.
        var service = (CNTService*)Module1.@new(68u);
        Module1.StringConstruct((std.basic_string*)service, HostTests.Ansi("CVNAgent"));
        Module1.runningService = service;
        Module1.AttachService(Module1.GetVNAgentInstance(), service);
        // RunService blocks on its own thread until it is told to stop.
        var thread = new Thread(() => Module1.RunService(0u, null));
        thread.Start();
        for (int i = 0; i < 500 && State(service) != 4; i++)
        {
            Thread.Sleep(10);
        }
        // State 4 is reached while running; control 4 leaves it there, and control 1 ends the loop
        // with state 1.
        Assert.Equal(4, State(service));
        Module1.HandleServiceControl(4u);
        Assert.Equal(4, State(service));
        Module1.HandleServiceControl(1u);
        Assert.True(thread.Join(5000));
        Assert.Equal(1, State(service));
    }

    [Fact]
    public void OneAgentWithItsSetupPath()
    {
        CVNAgent* agent = Module1.GetVNAgentInstance();
        Assert.True(agent == Module1.GetVNAgentInstance());
        var setup = (CSetupServer*)*(int*)&((byte*)agent)[32];
        sbyte* path = stackalloc sbyte[256];
        *Module1.GetSetupBuffer(setup) = 0;
        Assert.False(Module1.TryGetValnebexFullPath(agent, path));
        Module1.strcpy_s(Module1.GetSetupBuffer(setup), 256u, HostTests.Ansi("/opt/agent/setup"));
        Assert.True(Module1.TryGetValnebexFullPath(agent, path));
        Assert.Equal("/opt/agent/setup", HostTests.Text(path));
    }

    [Fact]
    public void AppVersionByType()
    {
        CVNAgent* agent = Module1.GetVNAgentInstance();
        var setup = (CSetupServer*)*(int*)&((byte*)agent)[32];
        // The agent's own version at offset 16 becomes 4.2, and the setup server gets the client
        // version 1.7.5.
        Module1.SetVersion((CVersion*)&((byte*)agent)[16], 4u, 2u);
        CVersion client;
        Module1.SetFromPacked(&client, 0x01070500u);
        Module1.SetSetupVersion(setup, &client);
        // Types 1000 and 3000 give the agent's version, 1 and 3001 the client's, and 2 gives 0.
        Assert.Equal(new[] { 0x04020000u, 0x04020000u, 0x01070500u, 0x01070500u, 0u },
            new[] { Module1.GetAppVersion(setup, 1000u), Module1.GetAppVersion(setup, 3000u), Module1.GetAppVersion(setup, 1u),
                Module1.GetAppVersion(setup, 3001u), Module1.GetAppVersion(setup, 2u) });
    }
}
