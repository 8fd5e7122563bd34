/*
 * Xunit tests for Module1's interop helpers and for starting and ending the viewer. Each test
 * drives one helper with plain values or native structs on the stack and checks what comes back,
 * either on the managed side or in native memory. Several tests touch static state in GardevikLib,
 * VMViewerLinker, VdcProject and Configuration3dView, so whatever one test leaves behind, such as
 * the full-screen mode or the distance unit, is still there when the next test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using CrtImplementationDetails;
using VdcCommon;
using VdcCommon.Geometry;
using VdcObjects;
using Xunit;

namespace DalnoNia.Tests
{
    public unsafe class ModuleTests
    {
        /// <summary>
        /// SetLastError makes the runtime record the error of the failing close, which GetLastError
        /// reads through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [Fact]
        public void TokensShareTheirValueWithNativeCodeThroughPinnedPointers()
        {
            using (CancelationToken cancel = new CancelationToken())
            using (ProgressToken progress = new ProgressToken())
            {
                Assert.False(cancel.Canceled);
                *(int*)cancel.GetCanceledPtr() = 1;
                Assert.True(cancel.Canceled);
                cancel.Canceled = false;
                Assert.Equal(0, *(int*)cancel.GetCanceledPtr());

                *(int*)progress.GetProgressPtr() = 42;
                Assert.Equal(42, progress.Progress);
            }
        }

        [Fact]
        public void ProjectFilesAreImportedAndRemoved()
        {
            fixed (char* path = "c:\\site\\terrain.vmf")
            fixed (char* parameters = "units=m")
            {
                Assert.True(Module1.ProjectImportFile(path, parameters));
                // VdcProject.ImportFile refuses a path it already holds, and removing a path a
                // second time finds nothing, so each second call is expected to fail.
                Assert.False(Module1.ProjectImportFile(path, parameters));
                Assert.True(Module1.ProjectRemoveImportedFile(path));
                Assert.False(Module1.ProjectRemoveImportedFile(path));
            }

            Module1.SetCurrentProjectDistanceUnit(EDistanceUnit.Foot);
            Assert.Equal(EDistanceUnit.Foot, Module1.GetCurrentProjectDistanceUnit());
            // The unit is expected to be stored in the shared Configuration3dView.configuration
            // instance as well as read back.
            Assert.Equal(EDistanceUnit.Foot, Configuration3dView.configuration._distanceUnit);
        }

        [Fact]
        public void GroupAndImportObjectListsConvertBothWays()
        {
            GardevikLib.VMGroupVector groups = new GardevikLib.VMGroupVector();
            List<VdcVmGroup> list = new List<VdcVmGroup> { new VdcVmGroup { id = 4, visible = true }, new VdcVmGroup { id = 9 } };
            Module1.ConvertVmGroupList(ref list, &groups, false, 2);
            List<VdcVmGroup> none = null;
            // A null list with b2to1 false is expected to leave the vector alone, because the
            // later read still finds both groups.
            Module1.ConvertVmGroupList(ref none, &groups, false, 2);
            List<VdcVmGroup> back = null;
            // With b2to1 true and a null list, a new list is expected; ConvertVmGroup fills each
            // entry from the native id and visibility.
            Module1.ConvertVmGroupList(ref back, &groups, true, 2);
            Assert.Equal(2, back.Count);
            Assert.Equal(4, back[0].id);
            Assert.True(back[0].visible);
            Assert.Equal(9, back[1].id);
            // Group 9 was never set visible, so false survives the round trip.
            Assert.False(back[1].visible);

            GardevikLib.ImportObjectVector imports = new GardevikLib.ImportObjectVector();
            List<VdcImportBaseObject> objects = new List<VdcImportBaseObject> { new VdcImportBaseObject { id = 12 } };
            Module1.ConvertImportObjectList(ref objects, &imports, false, 1);
            List<VdcImportBaseObject> objectsBack = null;
            Module1.ConvertImportObjectList(ref objectsBack, &imports, true, 1);
            Assert.Equal(12, objectsBack[0].id);
        }

        [Fact]
        public void NativePointsAreMadeWithAndWithoutAPoint()
        {
            GardevikLib.Point3d point = new GardevikLib.Point3d { x = 8 };
            Module1.ToNativePoint3d(&point, new VdcPoint3D { x = 1, y = 2, z = 3 });
            Assert.Equal(3, point.z);
            // The null call is expected to zero every coordinate, including the x of 8 that the
            // point started with.
            Module1.ToNativePoint3d(&point, null);
            Assert.Equal(0, point.x + point.y + point.z);
        }

        [Fact]
        public void HResultsAndWin32ErrorsAreThrown()
        {
            Assert.Throws<OutOfMemoryException>(() => Module1.ThrowHResult(unchecked((int)0x8007000E)));
            Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => Module1.ThrowHResult(unchecked((int)0x80004005))).ErrorCode);

            // close on descriptor -1 fails with error 9, and the expected code carries 9 in the
            // low bits after the 0x8007 Win32 prefix.
            close(-1); // EBADF, error 9
            Assert.Equal(unchecked((int)0x80070009), Assert.Throws<COMException>(() => Module1.ThrowLastWin32Error()).ErrorCode);
        }

        [Fact]
        public void AModuleLoadHandlerExceptionSurvivesSerializationAndPrintsBothExceptions()
        {
            ModuleLoadExceptionHandlerException exception = new ModuleLoadExceptionHandlerException("load failed", new InvalidOperationException("primary"), new ArgumentException("nested"));
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, exception);
            stream.Position = 0;
            ModuleLoadExceptionHandlerException copy = (ModuleLoadExceptionHandlerException)formatter.Deserialize(stream);
            Assert.Equal("nested", copy.NestedException.Message);

            string text = copy.ToString();
            Assert.Contains("load failed", text);
            // The expected text separates each header from its exception with a bare newline.
            Assert.Contains("--- Start of primary exception ---\nSystem.InvalidOperationException: primary", text);
            Assert.Contains("--- Start of nested exception ---\nSystem.ArgumentException: nested", text);
        }

        [Fact]
        public void StaticMethodsAreInvokedByName()
        {
            Assert.Equal(Path.GetTempPath(), Module1.InvokeStaticMethod("mscorlib.System.IO.Path.GetTempPath"));
            Assert.Null(Module1.InvokeStaticMethod("mscorlib.System.IO.Path.NoSuchMethod"));
            Assert.Null(Module1.InvokeStaticMethod("NoSuchAssembly.System.IO.Path.GetTempPath"));
            // Names with no assembly, unknown assemblies and unknown methods are expected to give
            // null, but a name with no dots at all is expected to throw instead.
            Assert.Throws<ArgumentOutOfRangeException>(() => Module1.InvokeStaticMethod("Path"));
        }

        [Fact]
        public void TheBufferedStreamBufferFlushesToStandardOutput()
        {
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                sbyte* buffer = stackalloc sbyte[8];
                Module1.buffered_streambuf streambuf = new Module1.buffered_streambuf();
                streambuf.baseStreambuf.pbase = buffer;
                // epptr is set one byte short of the 8-byte buffer, which leaves the byte that
                // overflow stores its character in.
                streambuf.baseStreambuf.epptr = buffer + 7;
                buffer[0] = (sbyte)'h';
                buffer[1] = (sbyte)'i';
                streambuf.baseStreambuf.pptr = buffer + 2;

                // Overflowing with '!' is expected to print "hi!" and return the character; -1 is
                // expected to be returned unchanged.
                Assert.Equal('!', Module1.BufferedStreambufOverflow(&streambuf, '!'));
                Assert.Equal(-1, Module1.BufferedStreambufOverflow(&streambuf, -1));
                buffer[0] = (sbyte)'o';
                streambuf.baseStreambuf.pptr = buffer + 1;
                // Sync is expected to print the one byte "o" and return 0, and the put position
                // must come back to pbase, as in BufferedStreambufFlush.
                Assert.Equal(0, Module1.BufferedStreambufSync(&streambuf));
                Assert.True(streambuf.baseStreambuf.pptr == buffer);
            }
            finally
            {
                Console.SetOut(stdout);
            }

            Assert.Equal("hi!o", output.ToString());
        }

        [Fact]
        public void TheApplicationExitHandlerDestroysTheEngineState()
        {
            Host.Start();
            Module1.OnApplicationExit(null, EventArgs.Empty);
            // DestroyStatics is what sets GardevikLib.view back to null, so a null view shows the
            // exit handler reached the engine's teardown.
            Assert.True(GardevikLib.view == null);
        }

        [Fact]
        public void EnableOculusSetsTheInvertedFullScreenModeThatTheViewOpensIn()
        {
            GardevikVMModel model = Host.Create();
            GardevikVMModel.EnableOculus(false);
            // The mode is the inverse of the flag: false stores 1, and View_Open copies the stored
            // mode into the view it opens.
            Assert.Equal(1, VMViewerLinker.fullscreenMode);
            model.StartViewer();
            Assert.Equal(1, VMViewerLinker.app->fullscreenMode);
            GardevikVMModel.EnableOculus(true);
            Assert.Equal(0, VMViewerLinker.fullscreenMode);
        }

        [Fact]
        public void CloseGlutEndsTheProcessWithExitCode1()
        {
            // The test reruns the current executable with the assembly that holds Host as its
            // argument, so the exit happens in a child and does not end this test run.
            ProcessStartInfo start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + typeof(Host).Assembly.Location + "\"") { UseShellExecute = false };
            using (Process child = Process.Start(start))
            {
                child.WaitForExit();
                Assert.Equal(1, child.ExitCode);
            }
        }
    }
}
