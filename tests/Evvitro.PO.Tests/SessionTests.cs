/*
 * Exercises sign-in and branch selection against a running test server. Each test signs in, either
 * directly through UserRepository or through the base class's SignIn helper, and then calls
 * repositories that take the session from the static Context. Context must therefore be filled
 * before any call that needs the user. Several tests change Context in place (password, server
 * address, stored settings) to steer the next request or to copy the answer the way the branch
 * menu does.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Repositories;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evvitro.PO.Tests
{
    /// <summary>J2 sign in and J3 choose a branch, through the repositories Login and SubsidiaryMenu use.</summary>
    public class SessionTests : ServerTest
    {
        [Fact]
        public async Task J2_SignIn_FillsUserAndPermissions()
        {
            // RequestLogin only returns the raw JSON answer. LoginStatus decides success from that
            // JSON, and FillUserAccess copies the user and permissions into Context, so
            // FillUserAccess belongs after a true LoginStatus.
            var users = new UserRepository();
            string json = await users.RequestLogin("admin", "admin123");

            Assert.True(users.LoginStatus(json));
            users.FillUserAccess(json);
            Assert.Equal("Laura Méndez", Context.User.Name);
            // Signing in alone leaves no branch chosen; a subsidiary belongs to the J3 step.
            Assert.Null(Context.Subsidiary);
            Assert.Contains(Context.Permissions, p => p.Id == 264);
            // The count pins the whole permission set, so a seed that adds or drops a permission
            // fails here even when 264 is still present.
            Assert.Equal(10, Context.Permissions.Count);
        }

        /// <summary>
        /// Every row must give a false LoginStatus rather than an exception: a wrong password, an
        /// empty password and an unknown user.
        /// </summary>
        [Theory]
        [InlineData("admin", "mala")]
        [InlineData("admin", "")]
        [InlineData("nadie", "admin123")]
        public async Task J2_SignIn_WrongOrEmptyCredentialsAreRefused(string user, string password)
        {
            var users = new UserRepository();

            Assert.False(users.LoginStatus(await users.RequestLogin(user, password)));
        }

        [Fact]
        public async Task J2_RequestWithATokenThatNamesNoUser_IsAnsweredMessageType3()
        {
            await SignIn();
            // Changing the stored password after sign-in makes the next request carry credentials
            // that name no user. The answer is still parsed as JSON rather than thrown as an
            // error.
            Context.User.Password = "otra";

            JObject answer = JObject.Parse(await new ConfigurationRepository().GetConfiguration("1"));

            Assert.Equal("3", answer["MessageType"].ToString());
            Assert.NotEmpty(answer["Message"].ToString());
        }

        [Fact]
        public async Task J3_Branches_AndTheChosenBranchSettingsReachContext()
        {
            await SignIn("norte", "norte123", 2, "Sucursal Norte");

            // Single() throws unless the user has exactly one branch, so this line also checks the
            // assignment.
            var branches = await new SubsidiaryRepository().GetUserSubsidiary();
            JObject jObject = JObject.Parse(await new ConfigurationRepository().GetConfiguration(branches.Single().Id.ToString()));
            // As SubsidiaryMenu.GetConfiguration stores them.
            Context.PO_PrefixBarCode = jObject["po_PrefixBarCode"].ToString();
            // A missing key fails at its ToString call and a malformed value fails in Convert,
            // before any assert runs.
            Context.PO_StartPositionBatch = Convert.ToInt16(jObject["po_StartPositionBatch"].ToString());
            Context.AllowPartialLoadPO = Convert.ToBoolean(jObject["allowPartialLoadPO"].ToString());
            Context.PO_IncludeQtyInBarCode = Convert.ToBoolean(jObject["po_IncludeQtyInBarCode"].ToString());

            Assert.Equal("Sucursal Norte", branches.Single().Name);
            Assert.Equal("1", jObject["MessageType"].ToString());
            Assert.Equal("20", Context.PO_PrefixBarCode);
            Assert.Equal(7, Context.PO_StartPositionBatch);
            Assert.False(Context.AllowPartialLoadPO);
            Assert.True(Context.PO_IncludeQtyInBarCode);
        }

        [Fact]
        public async Task J3_SettingsAnsweredWithAnHttpError_Throw()
        {
            await SignIn();
            // Appending a segment to the server address points the settings call at a route the
            // server does not have. GetConfiguration then throws HttpRequestException instead of
            // returning a JSON answer.
            Context.SetServer(Context.Server + "sin-ruta/");

            await Assert.ThrowsAsync<HttpRequestException>(() => new ConfigurationRepository().GetConfiguration("1"));
        }

        [Fact]
        public async Task J3_SettingsOfABranchNotAssignedToTheUser_AreRefused()
        {
            await SignIn("norte", "norte123", 2, "Sucursal Norte");

            // Branch 1 is not assigned to this user, so any MessageType other than 1 counts as a
            // refusal.
            JObject answer = JObject.Parse(await new ConfigurationRepository().GetConfiguration("1"));

            Assert.NotEqual("1", answer["MessageType"].ToString());
        }
    }
}
