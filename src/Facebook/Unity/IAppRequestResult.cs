/*
 * Result contract that adds a request identifier and an enumerable of recipient strings.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }

        IEnumerable<string> To { get; }
    }
}
