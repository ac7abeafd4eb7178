namespace ZombieApocalypse
{
	public partial class Character
	{
		/// <summary>
		/// A community member's vote, stored as an int in Voted: 0 means not voted yet.
		/// </summary>
		public enum VoteType
		{
			None,
			Yes,
			No,
		}
	}
}
