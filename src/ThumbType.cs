/*
 * Three-state thumb value (None, Up or Down), serializable with its owner.
 */
using System;

[Serializable]
public enum ThumbType
{
    None,
    Up,
    Down
}
