namespace RollBackLib.src.utils
{
	/// <summary>
	/// The choices a job schedule is made of; a schedule keeps the index into each list.
	/// </summary>
	public static class Scheduler
	{
		public static readonly string[] m_howOftenList = { "Daily", "Weekly", "Monthly" };

		public static readonly string[] m_whatTimeOfDayList = {
			"12 AM", "1 AM", "2 AM", "3 AM", "4 AM", "5 AM", "6 AM", "7 AM", "8 AM", "9 AM", "10 AM", "11 AM",
			"12 PM", "1 PM", "2 PM", "3 PM", "4 PM", "5 PM", "6 PM", "7 PM", "8 PM", "9 PM", "10 PM", "11 PM" };

		/// <summary>
		/// In the order of DayOfWeek, so an index compares with (int)DateTime.DayOfWeek.
		/// </summary>
		public static readonly string[] m_whatDayOfWeekList = {
			"Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

		public static readonly string[] m_whatDateList = {
			"1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15", "16",
			"17", "18", "19", "20", "21", "22", "23", "24", "25", "26", "27", "28", "29", "30", "31" };

		/// <summary>
		/// The hour, 0 to 23, of an index into m_whatTimeOfDayList.
		/// </summary>
		public static void toTimeOfDay(int index, ref int hour)
		{
			hour = index;
		}
	}
}
