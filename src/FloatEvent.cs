/*
 * A non-generic UnityEvent<float> subclass, so Unity can serialize a float-argument event and show
 * it in the Inspector.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class FloatEvent : UnityEvent<float>
{
}
