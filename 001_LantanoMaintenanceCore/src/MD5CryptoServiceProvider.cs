/*
 * Declares a class deriving from MD5 that adds no members.
 */
namespace Lantano.Maintenance.Core
{
	public class MD5CryptoServiceProvider : MD5 { }
}
