/*
 * Result contract visible only inside its assembly, adding a callback identifier string.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity
{
    internal interface IInternalResult : IResult
    {
        string CallbackId { get; }
    }
}
