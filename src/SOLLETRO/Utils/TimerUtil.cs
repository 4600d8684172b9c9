/*
 * Runs every Cycle and Delay each update from one shared instance, which is set in Awake. The
 * lists are created in VAwake, so Create and Remove calls fail until VAwake has run. Each VUpdate
 * advances cycles first and then delays. The Create methods register new timers, and the Remove
 * methods end them with or without callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


namespace SOLLETRO.Utils
{
	public class TimerUtil : PausableBehaviour {
		
		public static TimerUtil instance;
		
		private IList<Cycle> m_cycles;
		private IList<Delay> m_delays;
		
		public TimerUtil() { }
		
		public void Awake()
		{
			instance = this;
		}
		
		
		public override void VAwake(){
			base.VAwake();
			m_cycles = new List<Cycle>();
			m_delays = new List<Delay>();
		}
		
		public override void VUpdate(){
			base.VUpdate();
			ProcessCycles();
			ProcessDelays();
		}

		private void ProcessCycles(){
			// The loop goes backwards so that removing the current entry does not skip the next
			// one.
			for(int i = m_cycles.Count - 1; i > -1; i--){
				
				var cycle = m_cycles[i];
				
				// Multiplying by m_timeScale keeps a stopped cycle frozen.
				cycle.m_time -= Time.deltaTime * cycle.m_timeScale;
				
				if(cycle.m_time <= 0){
					
					// The clamp makes the ticked callback report exactly 0 on the frame a run
					// ends.
					cycle.m_time = 0;
					cycle.Tick();
					
					// With m_maxLoop 2, the first time m_time reaches zero the cycle loops into
					// run 2. The second time, RemoveCycle runs, which fires the ended callback.
					if(cycle.m_currentLoop >= cycle.m_maxLoop){
						this.RemoveCycle(cycle);
					}
					else{
						cycle.Loop();
					}
				}
				else if(!cycle.Stoppped){
					cycle.Tick();
				}
			}
		}
		
		private void ProcessDelays(){
			for(int i = m_delays.Count - 1; i >= 0; i--){
				
				var delay = m_delays[i];
				
				delay.m_elapsedTime += Time.deltaTime * delay.m_timeScale;
				
				// Tick runs on every pass, including the final one just before End.
				delay.Tick();
				
				if(delay.m_elapsedTime >= delay.m_duration || delay.m_removeNext){
					// Delays flagged by RemoveDelay already ran End, so they are only dropped
					// here.
					if(!delay.m_removeNext){
						delay.End(true);
					}
					m_delays.Remove(delay);
				}
				
			}
		}
		
		public Delay CreateDelay(float time, Action Callback){
			return this.CreateDelay(time, Callback, null);
		}
		
		public Delay CreateDelay(float time, Action Callback, Action<float> TickCallback){
			var delay = new Delay(time, Callback, TickCallback);
			m_delays.Add(delay);
			return delay;
		}
		
		public Cycle CreateCycle(float frequency, int loop, CycleStateChangedCallback CycleStarted, 
		CycleTickedCallback CycleTicked, CyclePerformedCallback CycleLooped,
		CycleStateChangedCallback CycleEnded){
			var cycle = new Cycle(frequency, loop, CycleStarted, CycleTicked, CycleLooped, CycleEnded);
			m_cycles.Add(cycle);
			return cycle;
		}
		
		public void RemoveCycle(Cycle cycle){		
			cycle.End();
			if(m_cycles.Contains(cycle)){
				m_cycles.Remove(cycle);
			}
		}
		
		/// <summary>
		/// End runs at once. A delay that is still in the list is only flagged here, so it stays
		/// until the next pass and gets one more Tick.
		/// </summary>
		public void RemoveDelay(Delay delay, bool withCallback = true){		
			delay.End(withCallback);
			if(m_delays.Contains(delay)){
				delay.m_removeNext = true;
			}
		}
		
		/// <summary>
		/// These drop the timer without any ended callback. RemoveCycle, by contrast, fires the
		/// callback even for a cycle that is not in the list.
		/// </summary>
		public void SilentRemoveCycle(Cycle cycle){
			m_cycles.Remove(cycle);
		}
		
		public void SilentRemoveDelay(Delay delay){
			m_delays.Remove(delay);
		}
	}
}
