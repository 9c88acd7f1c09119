using System;
using System.Runtime.InteropServices;
using DALMELIO.Extension.MidaDor.Util;
using Xunit;

namespace DALMELIO.Tests
{
    public class DllInvokeTests
    {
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
        public void AFailedLoadDoesNotThrowUntilInvoke()
        {
            var dll = new DllInvoke("/nonexistent/GSClient0.dll");
            Assert.Throws<ArgumentNullException>(() => dll.Invoke("pow", typeof(Pow)));
            Assert.Equal("No such file or directory", DllInvoke.GetSysErrMsg(2));
            Assert.Null(DllInvoke.GetSysErrMsg(123456));
        }
    }
}
