/*
 * Holds the state of one timed callback: TimerUtil adds scaled frame time to m_elapsedTime, calls
 * Tick every frame, and calls End once m_duration is reached.
 */
using System;
using UnityEngine;

public class Delay
{
	public float m_duration;
	public float m_timeScale;
	public float m_elapsedTime;
	/// <summary>
	/// RemoveDelay sets this after it has already run End, so the next pass drops the delay without
	/// a second callback.
	/// </summary>
	public bool m_removeNext;
	
	private Action<float> m_tickedCallback;
	private Action m_callback;
    
	public Delay(float duration, Action Callback, Action<float> TickedCallback){
		m_duration = duration;
		m_callback = Callback;
		m_tickedCallback = TickedCallback;
		m_removeNext = false;
		m_timeScale = 1;
	}
	
	public void End(bool withCallback){
		if(withCallback){
			if(m_callback != null){
				m_callback();
			}
		}
	}
	
	public void Tick(){
		if(m_tickedCallback != null){
			m_tickedCallback(m_elapsedTime);
		}
	}
}
