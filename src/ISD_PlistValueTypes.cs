/*
 * Value kinds, from scalar String, Integer, Float and Boolean up to nested Array and Dictionary.
 */
using UnityEngine;
using System;

public enum ISD_PlistValueTypes {
	String,
	Integer,
	Float,
	Boolean,
	Array,
	Dictionary
}
