/*
 * Base component that calls OnEnterSleeping once its transform has stayed within m_MoveThreshold
 * for m_TimeThreshold seconds. It calls OnExitSleeping when the object moves again or is
 * destroyed. Update runs a three-state machine (Moving, Stopping, Sleeping) that compares the
 * current position with m_LastPostion.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public abstract class CheckMovementSleep : MonoBehaviour {

    public float m_MoveThreshold = 0.1f;
    public float m_TimeThreshold = 0.2f;

    private State m_State;
    private Vector3 m_LastPostion;
    private float m_StopTime;

    protected abstract void OnEnterSleeping();
    protected abstract void OnExitSleeping();

    private void Start()
    {
        m_LastPostion = transform.position;
        m_State = State.Moving;
    }

    private enum State
	{
        Moving,
        Stopping,
        Sleeping
	}

	private void OnDestroy()
	{
        // Runs in every state, so a subclass can get an exit call without a prior enter.
        OnExitSleeping();
    }

    // Update is called once per frame
    private void Update () 
    {
        Vector3 worldPosition = transform.position;
        float distance = Vector3.Distance(worldPosition, m_LastPostion);

        switch (m_State)
        {
            case State.Moving:
                {
                    if (distance < m_MoveThreshold)
                    {
                        m_State = State.Stopping;
                        m_StopTime = Time.time;
                    }
                    // The reference position follows the object only while it is Moving, so in
                    // that state the test is per-frame displacement. In Stopping and Sleeping it
                    // is the total drift from where the object stopped: with a threshold of 0.1,
                    // many tiny steps adding up to 0.1 wake it.
                    m_LastPostion = worldPosition;
                }
                break;
            case State.Stopping:
                {
                    if (distance >= m_MoveThreshold)
                    {
                        m_State = State.Moving;
                    }
                    else if(Time.time - m_StopTime >= m_TimeThreshold)
                    {
                        m_State = State.Sleeping;
                        OnEnterSleeping();
                    }
                }
                break;
            case State.Sleeping:
                if(distance >= m_MoveThreshold)
                {
                    m_State = State.Moving;
                    OnExitSleeping();
                }
                break;
        }
    }
}
