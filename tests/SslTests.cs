/*
 * Checks that ValidateCerts follows certificate removal and generation, and that AdminTasks runs
 * the regenSSL task in this process and rejects an unknown task.
 */
using System;
using JalnoTro.LocalSign.SDK.Services;
using Xunit;

namespace LocalSign.Tests
{
    public class SslTests
    {
        [Fact]
        public void ValidateCertsFollowsGenerateAndRemove()
        {
            var ssl = new SSL();
            try
            {
                // Starting from a removal makes the first check independent of what an earlier
                // test left in the stores.
                ssl.RemoveCertFromStores();
                Assert.Equal(CertNotificationLevel.CERT_INVALID, ssl.ValidateCerts());

                ssl.GenerateSelfSignedSSLCert();
                Assert.Equal(CertNotificationLevel.NO_ACTION_NEEDED, ssl.ValidateCerts());

                ssl.RemoveCertFromStores();
                Assert.Equal(CertNotificationLevel.CERT_INVALID, ssl.ValidateCerts());
            }
            finally
            {
                // LocalSign's server needs one.
                ssl.GenerateSelfSignedSSLCert();
            }
        }
    }

    public class AdminTasksTests
    {
        [Fact]
        public void RegenSslRunsAtOnceForAnAdministratorAndReportsSuccess()
        {
            bool? succeeded = null;

            // Both the return value and the callback's true must report success, and the
            // certificate must be usable afterwards.
            Assert.True(AdminTasks.RunAdminTask(AdminTasks.regenSSL, null, ok => succeeded = ok, "LocalSign needs administrator rights"));

            Assert.True(succeeded);
            Assert.Equal(CertNotificationLevel.NO_ACTION_NEEDED, new SSL().ValidateCerts());
        }

        [Fact]
        public void AnUnknownTaskThrowsAndAnUnknownStartArgumentIsANormalStart()
        {
            // Assert.Throws requires exactly System.Exception, not a subtype, for a task name that
            // is not known.
            Assert.Throws<Exception>(() => AdminTasks.RunAdminTask("-format", new string[0], ok => { }, ""));

            // Returning at all means no task ran (a task ends the process).
            AdminTasks.HandleAdminTaskOnProgramStart(new[] { "-minimizeToTray" });
        }
    }
}
