/*
 * Checks that COMReg reports success for an existing temp file and failure for a missing path or
 * one ending in a quote.
 */
using Xunit;

namespace Bramezo.Trip.Xml.Install.Tests
{
	public class COMRegTests
	{
		[Fact]
		public void RegistersOnlyAnExistingFile()
		{
			string dll = System.IO.Path.GetTempFileName();
			Assert.True(COMReg.Register(dll));
			Assert.True(COMReg.Unregister(dll));
			Assert.False(COMReg.Register(dll + ".missing"));
			Assert.False(COMReg.Unregister(dll + ".missing"));
			Assert.False(COMReg.Register(dll + "\""));
		}
	}
}
