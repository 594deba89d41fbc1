/*
 * Starts a harness with the ProcessBridge business-logic plug-in and checks how a
 * CrossProcessCommandXME published on the in-process bus is routed. A command whose target is the
 * harness's own process (User) is republished to CrossPluginCommandXME subscribers with its
 * command, parameter and data. A command for another process reaches no subscriber here, and an
 * empty command is not handed on. Subscriptions are static, so parallel tests are disabled and the
 * harness is shut down in finally.
 */
using System;
using System.Collections.Generic;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.PubSub.ProcessBridge;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProcessBridgeBL.Tests
{
    public class ProcessBridgeTests
    {
        [Fact]
        public void TheBridgeHandsACommandToItsTargetsSubscribersAndClearsIt()
        {
            var harness = new VCAppHarness();
            // Plug-ins are loaded from the test output folder and initialized by Run, so the
            // bridge is already listening before the first publish.
            var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "bridge.log" };
            startInfo.Plugins.Add(new SimplePluginDefinition("ProcessBridge", Aspect.BL));
            harness.Run(startInfo);
            try
            {
                var received = new List<CrossPluginCommandXME>();
                // Subscribe takes the list's Add. Because Assert.Single follows Publish straight
                // away, delivery has to happen within Publish.
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(received.Add);
                byte[] payload = { 1, 2, 3 };

                // This harness is the User process: a command for it is published here.
                var local = new CrossProcessCommandXME { Command = "FixActionScriptExecutionCompleted", Parameter = "p", Data = payload, TargetProcess = VCHostProcess.User };
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(local);
                Assert.Single(received);
                Assert.Equal("FixActionScriptExecutionCompleted", received[0].Command);
                Assert.Equal("p", received[0].Parameter);
                // The same array reaches the subscriber; it is not copied.
                Assert.Same(payload, received[0].Data);
                // The bridge clears the Command of the object it handled, so a published command
                // is consumed once.
                Assert.Equal(string.Empty, local.Command);

                // A process that doesn't listen gets nothing, and nothing is published here.
                var away = new CrossProcessCommandXME { Command = "InternetConnectionState", Parameter = "connected", TargetProcess = VCHostProcess.EmergencyLaunch };
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(away);
                Assert.Single(received);
                // The command is cleared even though nothing was delivered.
                Assert.Equal(string.Empty, away.Command);

                // An empty command is not handed on.
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(new CrossProcessCommandXME { Command = string.Empty, TargetProcess = VCHostProcess.User });
                Assert.Single(received);
            }
            finally
            {
                harness.Shutdown();
            }
        }
    }
}
