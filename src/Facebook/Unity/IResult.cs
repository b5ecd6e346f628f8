/*
 * Base contract for the result interfaces here: error text, a parsed dictionary, the raw text and
 * a cancelled flag.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
}
