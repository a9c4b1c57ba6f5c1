/*
 * Tests the Optima connection helper and its view-model command by capturing what they write to
 * Trace. Record attaches a Recorder listener only while an action runs, so traced lines such as
 * the availability flags and "cleanup called" can be asserted afterwards. A Recorder can throw
 * once when a line with a given prefix is written, which makes connecting fail partway through and
 * shows that cleanup still runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CloudStairsClientConfigUi.Commands;
using Optima.Domain;
using Optima.Infrastructure.Commands;
using Optima.Infrastructure.Wpf;
using Optima.Resources;
using Xunit;

namespace CloudStairs.Tests
{
    /// <summary>
    /// Off Windows the script control is the stand-in: it knows the procedures the scripts declare
    /// and cannot execute them, so the connection test answers false.
    /// </summary>
    public class OptimaTests
    {
        /// <summary>
        /// Records what the connection test traces; optionally throws once on a line.
        /// </summary>
        class Recorder : TraceListener
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public string ThrowOn;
            public override void Write(string message) { }
            public override void WriteLine(string message)
            {
                Lines.Enqueue(message);
                // ThrowOn is cleared before throwing, so it fires once and later lines, including
                // the cleanup trace, are recorded normally.
                if (ThrowOn != null && message.StartsWith(ThrowOn))
                {
                    ThrowOn = null;
                    throw new InvalidOperationException("connect failed");
                }
            }
        }

        static Recorder Record(Action action)
        {
            var recorder = new Recorder();
            Trace.Listeners.Add(recorder);
            // The listener is removed even when the action throws, so no test leaves it attached
            // to the process-wide Trace.Listeners.
            try { action(); }
            finally { Trace.Listeners.Remove(recorder); }
            return recorder;
        }

        [Fact]
        public void ConnectionStringIsBuiltFromTheSqlSettingsAfterTheScriptAndItsCleanup()
        {
            string connectionString = null;
            var trace = Record(() => connectionString = new OptimaTestConnection().GetConnectionString("Firma", "admin", "pw", true, false, true, false, "sql1", "sa", "secret", "CDN_KNF"));

            // The server, user, password and database come from the last four arguments, "sql1",
            // "sa", "secret" and "CDN_KNF".
            Assert.Equal("Provider=SQLOLEDB;Password=secret;Persist Security Info=True;User ID=sa;Extended Properties=\"Server=sql1;Database=CDN_KNF;Trusted_Connection=no\";", connectionString);
            Assert.Contains("cleanup called", trace.Lines);
        }

        [Fact]
        public void ConnectionTestGivesTheScriptsAnswerAndCleansUpAlsoWhenConnectingThrows()
        {
            bool connected = true;
            // The answer is false because no script procedure actually runs. The availability
            // flags are still traced before cleanup.
            var trace = Record(() => connected = new OptimaTestConnection().TestConnection("Firma", "admin", "pw", true, true, false, false));
            Assert.False(connected);
            Assert.Contains("isKasaBankPlusAvailable:True", trace.Lines);
            Assert.Contains("cleanup called", trace.Lines);

            // This listener is added directly, not through Record, so it stays attached while the
            // expected exception passes through Assert.Throws.
            var failing = new Recorder { ThrowOn = "isHandelPlusAvailable" };
            Trace.Listeners.Add(failing);
            try
            {
                // The exception raised from the listener reaches the caller unchanged, with its
                // own message.
                var ex = Assert.Throws<InvalidOperationException>(() => new OptimaTestConnection().TestConnection("Firma", "admin", "pw", false, false, false, false));
                Assert.Equal("connect failed", ex.Message);
            }
            finally { Trace.Listeners.Remove(failing); }
            // Cleanup is traced after the failure, so it still runs when connecting throws.
            Assert.Contains("cleanup called", failing.Lines);
        }

        [Fact]
        public void TestConnectionCommandOnTheViewModelReportsTheFailure()
        {
            var messages = new List<string>();
            var viewModel = new OptimaConnectionViewModel { ErpCompanyName = "Firma", ErpUserName = "admin", ErpUserPassword = "pw", IsHandelAvailable = true };
            // The command reports through the callback it is given. A failed test connection
            // yields exactly one message, the localized failure text.
            new TestErpConnectionProcessCommand(new CommandBasicArgs<OptimaConnectionViewModel>(viewModel, messages.Add)).Execute();
            Assert.Equal(new[] { Strings.FailedConnectToOptima }, messages);
        }
    }
}
