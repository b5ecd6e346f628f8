/*
 * Result contract that adds the AccessToken carried by the result.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity
{
    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }
}
