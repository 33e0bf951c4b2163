using System;
using System.IO;
using SharedCS.ServiceConfig.Model;
using Xunit;

namespace BackEnd.Tests.SharedCS
{
    public class ServiceConfigTests
    {
        static ServiceConfigTests()
        {
            // The advapi32 stand-in's users file (stubs/native/advapi32.c).
            string users = Path.Combine(Path.GetTempPath(), "BackEnd.Tests.logon-users");
            File.WriteAllText(users, "# test accounts\nCONTOSO\\svc\tPa55\nsvc@contoso.local\tPa55\n");
            Environment.SetEnvironmentVariable("NX_LOGON_USERS", users);
        }

        [Theory]
        [InlineData(@"CONTOSO\svc", "Pa55", ServiceConfigResult.Success)]
        [InlineData(@"contoso\SVC", "Pa55", ServiceConfigResult.Success)]
        [InlineData("svc@contoso.local", "Pa55", ServiceConfigResult.Success)]
        [InlineData(@"CONTOSO\svc", "pa55", ServiceConfigResult.LogonFailed)]
        [InlineData(@"OTHER\svc", "Pa55", ServiceConfigResult.LogonFailed)]
        [InlineData("svc", "Pa55", ServiceConfigResult.LogonFailed)]
        public void ServiceLogonIsCheckedLikeWindows(string user, string password, ServiceConfigResult expected)
        {
            // Made by reflection: the test project has no System.ServiceProcess reference.
            var config = (IServiceConfig)Activator.CreateInstance(typeof(ServiceConfigModel), "NXExchangeOptimizerSvc", null);

            Assert.Equal(expected, config.CheckServiceCredentials(user, password));
        }
    }
}
