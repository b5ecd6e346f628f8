/*
 * Result contract that can also expose a list of objects and a Texture2D.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }

        Texture2D Texture { get; }
    }
}
