/*
 * Generic callback shape for any result type that implements IResult, returning nothing.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
