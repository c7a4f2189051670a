/*
 * Carries a playlist's name, ID, system flag and item list, with no logic.
 */
using System;
using System.Collections.Generic;

namespace iTunesAnalyze.LibraryWriteData
{
	public class PlaylistDiscrible
	{
		public string PlaylistName { get; set; }

		public Int64 PlaylistID { get; set; }

		public bool IsSystemPlaylist { get; set; }

		/// <summary>
		/// Stays null until a caller assigns a list.
		/// </summary>
		public List<int> Items { get; set; }
        public int IsSuccess { get; set; }
	}
}
