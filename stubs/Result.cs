// Stand-in for SA.Common.Models' Result: the outcome handed to share callbacks.
namespace SA.Common.Models
{
	public class Result
	{
		public readonly bool IsSucceeded;

		public Result(bool succeeded)
		{
			IsSucceeded = succeeded;
		}
	}
}
