/*
 * Holds a single photo location string and defines no behaviour.
 */
namespace HNote.Shared
{
	public class DeletePhotoPubSub
	{
		public string PhotoLocation { get; set; }
	}
}
