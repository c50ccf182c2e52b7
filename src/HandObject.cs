/*
 * Stores a sorting group, a target position, a transition speed and a movability flag for this
 * object; Activate invokes the OnActivated callback only when one is set.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class HandObject : MonoBehaviour
{
    public SortingGroup SortingGroupPtr;

    private Vector3 targetPos;
    public Vector3 TargetPos { get => targetPos; set => targetPos = value; }

    public Action OnActivated;

    public float TransitionSpeed = 1;

    public bool CanBeMoved = true;

    public void Activate()
    {
        if(OnActivated != null)
            OnActivated();
    }
}
