/*
 * Checks ServiceLoader and HardwarePropertyReader against the backend library, which is copied
 * into a fresh current folder for each test. The backend answers from hardware.tsv. Each line
 * holds a GPU index, an attribute name and a value, with index -1 for system-wide entries. The
 * Backend collection keeps xUnit from running these tests in parallel with others in that
 * collection, since each one changes the process's current folder.
 */
using System;
using System.IO;
using NVIDIA.UpdateService;
using NVIDIA.UpdateService.Backend;
using NVIDIA.UpdateService.Hardware;
using Xunit;

namespace Parts.Tests.UpdateService
{
    [Collection("Backend")]
    public class HardwarePropertyReaderTests
    {
        private readonly BackendFolder _backend = new BackendFolder();

        [Fact]
        public void LoadBindsEverySignatureOfTheBackendInTheCurrentFolder()
        {
            Assert.True(ServiceLoader.Load(out var methods));

            Assert.IsType<NativeMethod>(methods);
            foreach (var signature in NativeMethodSignature.SignatureCollection)
            {
                // Load<T> is generic, so it is called by reflection for each delegate type in
                // SignatureCollection, and each call must return a delegate of that type.
                Assert.IsAssignableFrom(signature, typeof(NativeMethodAccessor).GetMethod("Load").MakeGenericMethod(signature).Invoke(methods, null));
            }
        }

        [Fact]
        public void WithoutABackendLoadAnswersFalseAndNullMethodsThatAreNotInitialised()
        {
            // An empty folder with no backend library.
            Directory.SetCurrentDirectory(Parts.Tests.Settings.Store.NewFolder());

            Assert.False(ServiceLoader.Load(out var methods));

            Assert.IsType<NullNativeMethod>(methods);
            var count = -1;
            // The null methods answer RETURN_CODE_NOTINIT and set the count from -1 to 0.
            Assert.Equal(ReturnCode.RETURN_CODE_NOTINIT, methods.Load<NativeMethodSignature.GetHardwareInformation>()(out _, ref count));
            Assert.Equal(0, count);
            var reader = new HardwarePropertyReader(methods);
            Assert.Equal(0, reader.GpuCount);
            Assert.Equal(string.Empty, reader.GetSignedGpuId(new SigningPayload(1, "key", "nonce", "1.0", "560.70")));
        }

        [Fact]
        public void ALibraryMissingAnExportIsRefused()
        {
            // A library lacking the backend's exports is copied in under the backend's file name;
            // Load throws EntryPointNotFoundException instead of answering false.
            new BackendFolder("libkernel32.so");

            Assert.Throws<EntryPointNotFoundException>(() => ServiceLoader.Load(out _));
        }

        [Fact]
        public void AttributesAreReadByGpuPositionWithThePrimaryAndTheSystemEntries()
        {
            _backend.Write("hardware.tsv", "-1\tDriverVersion\t560.70", "5\tName\tFive", "5\tIsPrimary\t1", "0\tName\tZero", "0\tIsPrimary\t0", "0\tBlank\t ", "2\tName\tTwo");

            var reader = new HardwarePropertyReader(_backend.Load());

            // GPUs are placed by ascending index, so indexes 0, 2 and 5 become positions 0, 1 and
            // 2. The primary is index 5, flagged by IsPrimary 1, and the -1 entry is not counted
            // as a GPU.
            Assert.Equal(3, reader.GpuCount);
            Assert.Equal("Zero", reader.ReadGpuAttribute(0, "Name"));
            Assert.Equal("Two", reader.ReadGpuAttribute(1, "Name"));
            Assert.Equal("Five", reader.ReadPrimaryGpuAttribute("Name"));
            Assert.Equal("560.70", reader.ReadHardwareAttribute("DriverVersion"));
            // Missing or whitespace-only values read as empty strings, while a position past the
            // last GPU throws.
            Assert.Equal(string.Empty, reader.ReadHardwareAttribute("Name"));
            Assert.Equal(string.Empty, reader.ReadGpuAttribute(0, "Blank"));
            Assert.Throws<IndexOutOfRangeException>(() => reader.ReadGpuAttribute(3, "Name"));
        }

        [Fact]
        public void RefreshRaisesItsEventAndAnEmptyOrFailedAnswerKeepsTheOldCache()
        {
            _backend.Write("hardware.tsv", "0\tName\tFirst");
            var reader = new HardwarePropertyReader(_backend.Load());
            var refreshed = 0;
            reader.PropertyRefreshed += (sender, args) => refreshed++;
            // No GPU is flagged here, yet the primary read answers from the only one.
            Assert.Equal("First", reader.ReadPrimaryGpuAttribute("Name"));

            _backend.Write("hardware.tsv", "0\tName\tFirst", "1\tName\tSecond", "1\tIsPrimary\t1");
            reader.RefreshCachedProperties();
            // The handler was attached after construction, so only this refresh counts.
            Assert.Equal(1, refreshed);
            Assert.Equal("Second", reader.ReadPrimaryGpuAttribute("Name"));

            // A whitespace-only answer and then a missing file are both treated as no answer: the
            // event is not raised and the two cached GPUs stay.
            _backend.Write("hardware.tsv", "0\tName\t ");
            reader.RefreshCachedProperties();
            _backend.Delete("hardware.tsv");
            reader.RefreshCachedProperties();
            Assert.Equal(1, refreshed);
            Assert.Equal(2, reader.GpuCount);
            Assert.Equal("Second", reader.ReadPrimaryGpuAttribute("Name"));
        }

        [Fact]
        public void ThePrimaryGpuIdIsSignedForThePayload()
        {
            _backend.Write("hardware.tsv", "0\tGpuId\tGPU-A", "1\tGpuId\tGPU-B", "1\tIsPrimary\t1");
            var reader = new HardwarePropertyReader(_backend.Load());

            var signed = reader.GetSignedGpuId(new SigningPayload(2, "key", "nonce-1", "3.0", "560.70"));

            // The result begins with the primary GPU's id and the sign mode; equal payloads sign
            // alike, and a new nonce changes the result.
            Assert.StartsWith("GPU-B:2:", signed);
            Assert.Equal(signed, reader.GetSignedGpuId(new SigningPayload(2, "key", "nonce-1", "3.0", "560.70")));
            Assert.NotEqual(signed, reader.GetSignedGpuId(new SigningPayload(2, "key", "nonce-2", "3.0", "560.70")));

            // Without a refresh the result still changes, so signing reads the backend's current
            // data; with no GPU flagged primary there, it returns an empty string.
            _backend.Write("hardware.tsv", "0\tGpuId\tGPU-A");
            Assert.Equal(string.Empty, reader.GetSignedGpuId(new SigningPayload(2, "key", "nonce-1", "3.0", "560.70")));
        }
    }
}
