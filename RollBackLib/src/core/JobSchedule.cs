using System;
using RollBackLib.src.utils;

namespace RollBackLib.src.core
{
	/// <summary>
	/// Schedule settings for one job; every public setter flags m_Modified so callers can tell the
	/// schedule changed.
	/// </summary>
	[Serializable]
	public class JobSchedule
	{

		public bool m_Modified=false;	// we track if the schedule has been modified.

		public int m_HowOften {
			get{ return m_howOften;}
			set {m_Modified = true; m_howOften = value;}
		}
		public int m_WhatTimeOfDay  {
			get{ return m_whatTimeOfDay;}
			set {m_Modified = true; m_whatTimeOfDay = value;}
		}
		public int m_WhatDayOfWeek  {
			get{ return m_whatDayOfWeek;}
			set {m_Modified = true; m_whatDayOfWeek = value;}
		}
		public int m_WhatDate  {
			get{ return m_whatDate;}
			set {m_Modified = true; m_whatDate = value;}
		}
		public bool m_Enabled {
			get{ return m_enabled;}
			set {m_Modified = true; m_enabled = value;}
		}

		private int m_howOften, m_whatTimeOfDay, m_whatDayOfWeek, m_whatDate;
		private bool m_enabled;

		public JobSchedule ()
		{

			m_HowOften = 0;
			m_WhatTimeOfDay = 3;
			m_Enabled = false;
			this.validateSchedule ();

		}

		public void validateSchedule ()
		{
			int howOften = m_howOften;
			int whatTimeOfDay = m_whatTimeOfDay;
			int whatDayOfWeek = m_whatDayOfWeek;
			int whatDate = m_whatDate;
			// Runs the static check on copies, then writes back through the properties, so
			// m_Modified ends up true even when nothing changed.
			validateSchedule (ref howOften, ref whatTimeOfDay, ref whatDayOfWeek, ref whatDate);
			m_HowOften = howOften;
			m_WhatTimeOfDay = whatTimeOfDay;
			m_WhatDayOfWeek = whatDayOfWeek;
			m_WhatDate = whatDate;

		}

		/// <summary>
		/// Clamps out-of-range howOften to 0 and time-of-day index to 3, then sets to -1 whichever
		/// day-of-week or date field the chosen frequency does not use.
		/// </summary>
		public static void validateSchedule (ref int howOften, ref int whatTimeOfDay, ref int whatDayOfWeek, ref int whatDate)
		{

			if (howOften < 0 || howOften >= Scheduler.m_howOftenList.Length) {
				log.Warn ("Invalid value for 'howOften' " + howOften + ", reseting to 0");
				howOften = 0;
			}

			if (whatTimeOfDay < 0 || whatTimeOfDay >= Scheduler.m_whatTimeOfDayList.Length) {
				whatTimeOfDay = 3;
			}


			switch (howOften) {
			case 0: // time of day
				whatDate = -1;
				whatDayOfWeek = -1;
				break;
			case 1: // day of week
				whatDate = -1;
				break;
			case 2: // monthly
				whatDayOfWeek = -1;
					break;
				default:
					break;
			}

		}

		/// <summary>
		/// Returns true when a run is due: the local hour, weekday or date has come, and lastRun
		/// is from before this day's, week's or month's turn.
		/// </summary>
		public bool timeToSchedule (DateTime lastRun)
		{
			bool scheduled = false;
			DateTime now = System.DateTime.Now;
			int tod=0;
			Scheduler.toTimeOfDay (m_WhatTimeOfDay, ref tod);
			switch (m_HowOften) {
			case 0: // time of day -->
				if (now.Hour == tod) {
					// Same year, day of year and hour as now means this hour's run already
					// happened, so it is not repeated.
					bool alreadyRunToday = lastRun.Year == now.Year && 
												lastRun.DayOfYear == now.DayOfYear && 
												lastRun.Hour == tod;
					if (!alreadyRunToday) {
						scheduled = true;
					}
				}
				break;
			case 1: // every day of week
				// Due on the chosen weekday, or a later day of the same week if that one was
				// missed, until a run on or after this week's chosen day.
				if ((int)now.DayOfWeek >= m_WhatDayOfWeek && lastRun < now.Date.AddDays(m_WhatDayOfWeek - (int)now.DayOfWeek)) {
					scheduled = true;
				}
				break;
			case 2: // monthly
				int daysInCurrentMonth = System.DateTime.DaysInMonth(now.Year, now.Month);
				// The first day of this month that the date test below accepts; a run on or after
				// it is this month's run.
				int firstDueDay = (m_WhatDate >= daysInCurrentMonth) ? 1 : Math.Max(1, m_WhatDate);
				if (lastRun < now.Date.AddDays(firstDueDay - now.Day)) {
					// A date at or past the month's length qualifies on any day of that month; e.g.
					// date 31 in a 30-day month does.
					if (m_WhatDate >= daysInCurrentMonth || now.Day >= m_WhatDate) {
						scheduled = true;
					}
				}	
				break;
			
			}

			return scheduled;
		}


		/// <summary>
		/// Before the switch, the -1 fields set by validation would be out of range as list
		/// indexes.
		/// </summary>
		public string getScheduleString ()
		{
			string sch = "Not Scheduled";

			if (m_Enabled) {
				switch (m_HowOften) {
				case 0: // time of day -->
					sch = Scheduler.m_howOftenList [0] + " at " + Scheduler.m_whatTimeOfDayList [m_WhatTimeOfDay];
					break;
				case 1: // every day of week
					sch = Scheduler.m_howOftenList [1] + " at " + Scheduler.m_whatTimeOfDayList [m_WhatTimeOfDay] + " on " + Scheduler.m_whatDayOfWeekList [m_WhatDayOfWeek];
					break;
				case 2: // monthly
					sch = Scheduler.m_howOftenList [2] + " at " + Scheduler.m_whatTimeOfDayList [m_WhatTimeOfDay] + " on day " + Scheduler.m_whatDateList [m_WhatDate];
					break;
				}
			}

			return sch;
		}

		private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(JobSchedule));
	}
}
