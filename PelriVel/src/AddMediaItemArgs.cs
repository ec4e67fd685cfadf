/*
 * Immutable set of arguments for adding one media item; when omitted, the name and additional info
 * default to empty strings and the hash to null.
 */
namespace PelriVel {
	public class AddMediaItemArgs {
		public string Path       { get; }
		public string Id         { get; }
		public string Name       { get; }
		public string Hash       { get; }
		public string AdditionalInfo { get; }

		public AddMediaItemArgs(string mediaPath, string mediaId, string name = "", string hash = null,
			string additionalInfo = "") {
			Path  = mediaPath;
			Id    = mediaId;
			Name  = name;
			Hash  = hash;
			AdditionalInfo = additionalInfo;
		}
	}
}
