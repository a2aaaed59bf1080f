using System;

namespace IXROVAN {
	//Gives the wall-clock time that timers and map dates are saved and compared in, across runs
	public class TimeController : SingletonComponent<TimeController> {
		/// <summary>
		/// Seconds since the Unix epoch, UTC, with fractions.
		/// </summary>
		public double NowSec() {
			return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
		}
	}
}
