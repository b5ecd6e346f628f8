/*
 * Image encodings for loading: PNG, which is the default, or JPEG.
 */
using UnityEngine;

public enum IOSGalleryLoadImageFormat {
	PNG, 
	JPEG
}
