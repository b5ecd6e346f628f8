/*
 * Result contract that adds a post identifier string.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IShareResult : IResult
    {
        string PostId { get; }
    }
}
