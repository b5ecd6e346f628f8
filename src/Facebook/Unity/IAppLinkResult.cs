/*
 * Result contract that adds link fields: two URL strings, a ref string and a dictionary of extra
 * values.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IAppLinkResult : IResult
    {
        string Url { get; }

        string TargetUrl { get; }

        string Ref { get; }

        IDictionary<string, object> Extras { get; }
    }
}
