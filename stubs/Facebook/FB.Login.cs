// Stand-in for the Facebook SDK's login (FB.LogInWithReadPermissions), part of FB.cs: a local login
// dialog that gives a local token (the user id "local-user"), or fails if FB.LoginFails is set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity {
    public static partial class FB {
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
            List<string> granted = permissions == null ? new List<string>() : permissions.ToList();
            Dialog(() => {
                string error = !IsInitialized ? "FB.Init() has not been called." : LoginFails ? "The login failed." : null;
                if (error == null) AccessToken.CurrentAccessToken = new AccessToken("local-token-" + Guid.NewGuid().ToString("N"), "local-user", granted);
                var result = new LoginResult(error, error == null ? AccessToken.CurrentAccessToken : null);
                if (error == null) {
                    result.ResultDictionary["access_token"] = result.AccessToken.TokenString;
                    result.ResultDictionary["user_id"] = result.AccessToken.UserId;
                }
                if (callback != null) callback(result);
            });
        }
    }

    class LoginResult : Result, ILoginResult {
        public LoginResult(string error, AccessToken token) : base(error) { AccessToken = token; }

        public AccessToken AccessToken { get; private set; }
    }
}
