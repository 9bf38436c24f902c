/*
 * Carries a success flag and error text, both set through the constructor and read-only outside
 * the class.
 */
namespace Lantano.Maintenance.Core
{
	public class ValuePickerResult
	{
		public ValuePickerResult(bool success, string errorText)
		{
			Success = success;
			ErrorText = errorText;
		}

		public bool Success { get; private set; }
		public string ErrorText { get; private set; }
	}
}
