/*
 * Holds a single photo location string and defines no behaviour.
 */
namespace HNote.Shared
{
	public class ShowPhotoPubSub
	{
		public string PhotoLocation { get; set; }
	}
}
