/*
 * Result contract that adds a single group identifier string.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IGroupCreateResult : IResult
    {
        string GroupId { get; }
    }
}
