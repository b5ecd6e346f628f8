/*
 * Store choice between two markets; GooglePlay comes first, so it is the zero default.
 */
using UnityEngine;

public enum UniRateMarketType{
	GooglePlay, AmazonAppstore
}
