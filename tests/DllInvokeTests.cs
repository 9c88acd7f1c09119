/*
 * Exercises DllInvoke against the platform C math library libm.so.6: a resolved export becomes a
 * callable delegate, an unknown export makes Invoke throw ArgumentNullException, and a failed load
 * throws DllNotFoundException carrying the loader's own error text.
 */
using System;
using System.Runtime.InteropServices;
using DALMELIO.Extension.MidaDor.Util;
using Xunit;

namespace DALMELIO.Tests
{
    public class DllInvokeTests
    {
        /// <summary>
        /// Cdecl matches the C calling convention of pow, so pow(2, 10) must come back as 1024.0.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate double Pow(double x, double y);

        [Fact]
        public void InvokeGivesADelegateThatCallsTheExport()
        {
            var pow = (Pow)new DllInvoke("libm.so.6").Invoke("pow", typeof(Pow));
            Assert.Equal(1024.0, pow(2, 10));
        }

        [Fact]
        public void ANameTheLibraryDoesNotExportFailsInInvoke()
        {
            var dll = new DllInvoke("libm.so.6");
            Assert.Throws<ArgumentNullException>(() => dll.Invoke("no_such_export", typeof(Pow)));
        }

        [Fact]
        public void AFailedLoadThrowsWithTheLoadersErrorText()
        {
            var e = Assert.Throws<DllNotFoundException>(() => new DllInvoke("/nonexistent/GSClient0.dll"));
            Assert.Equal("No such file or directory", e.Message);
            Assert.Null(DllInvoke.GetSysErrMsg(123456));
        }
    }
}
