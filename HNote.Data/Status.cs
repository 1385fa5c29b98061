/*
 * Named note states with explicit integer values, Draft 0 and Submitted 2.
 */
namespace HNote.Data
{
    public enum Status
    {
        Draft = 0,
        Submitted = 2
    }
}
