/*
 * Runs the ClearRegistry program's entry point in process with different arguments and, after each
 * run, reads NeedRebootOrShutDown under the program's key in HKLM to see whether the value is
 * still there.
 */
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace ClearRegistry.Tests
{
    public class ClearRegistryTests
    {
        static readonly Assembly Program = Assembly.Load("ClearRegistry");
        /// <summary>
        /// The subkey comes from the program's own private constant through reflection, so the test
        /// always targets the key the program uses; GetRawConstantValue reads a const field without
        /// an instance.
        /// </summary>
        static readonly string SubKey = (string)Program.GetType("ClearRegistry.Program")
            .GetField("REGISTRY_SUB_KEY_MITEVEL", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
        const string Value = "NeedRebootOrShutDown";

        static object RunMain(params string[] args)
        {
            // The entry point gets a single string[] argument, so it must be a Main that takes
            // args; a Main without parameters would make Invoke throw.
            var main = Program.EntryPoint;
            main.Invoke(null, new object[] { args });
            // The result is null when either the key or the value is missing.
            using (var key = Registry.LocalMachine.OpenSubKey(SubKey))
                return key?.GetValue(Value);
        }

        [Fact]
        public void ClearDeletesTheRebootValueAndOtherArgumentsLeaveIt()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SubKey))
                key.SetValue(Value, 1);

            Assert.NotNull(RunMain());
            Assert.NotNull(RunMain("-other"));
            // An upper-case switch is expected to clear the value, so the switch is matched
            // without regard to case.
            Assert.Null(RunMain("-CLEAR"));
            // A second run finds nothing to delete and must not fail.
            Assert.Null(RunMain("-clear"));
        }
    }
}
