/*
 * Callback shape that receives a bool shown flag and returns nothing.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void HideUnityDelegate(bool isUnityShown);
}
