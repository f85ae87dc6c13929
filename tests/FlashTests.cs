/*
 * Tests firmware upload over the RS232 link against the device process behind a socat pty pair.
 * Each test writes a random image file, calls Flash, then pumps the UI queue until ExitFlashMode
 * fires. It then checks the FlashEvent states and the file the device wrote. Flash returns at once
 * with ConnectionStatus already FlashMode, while the states arrive only as the queue is pumped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TorsaRen.Command;
using TorsaRen.Program;
using Xunit;

namespace TorsaRen.Tests
{
    public class FlashTests
    {
        /// <summary>
        /// Seeding Random with Size makes every image of a given size, for example 3000 bytes,
        /// identical on each run, so a failing case repeats.
        /// </summary>
        static string Image(cStandIn dev, int Size)
        {
            byte[] data = new byte[Size];
            new Random(Size).NextBytes(data);
            string file = Path.Combine(dev.Dir, "obraz.bin");
            File.WriteAllBytes(file, data);
            return file;
        }

        [Fact]
        public void Flash_UploadsImage()
        {
            using (cStandIn dev = new cStandIn(Serial: true))
            {
                Dralerix d = dev.Open(dev.Rs232());
                string image = Image(dev, 3000);
                List<cFlash.eState> states = new List<cFlash.eState>();
                bool entered = false, exited = false;
                d.EnterFlashMode += (s, a) => entered = true;
                d.FlashEvent += (s, a) => states.Add(a.State);
                d.ExitFlashMode += (s, a) => exited = true;
                d.Flash(new cFlash.cFlashFile(image));
                // Checked right after Flash returns and before any pumping, so the switch to
                // FlashMode happens synchronously even though the transfer does not.
                Assert.Equal(eConnectionStatus.FlashMode, d.ConnectionStatus);
                Assert.True(dev.Ui.Pump(() => exited, 20000));
                Assert.True(entered);
                Assert.Equal(new[] { cFlash.eState.Start, cFlash.eState.Sending, cFlash.eState.Finish, cFlash.eState.Ready }, states.ToArray());
                // The device writes what it received to fw.bin, the --flash-out path set by
                // cStandIn, so byte equality covers the whole upload.
                Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(Path.Combine(dev.Dir, "fw.bin")));
            }
        }

        [Fact]
        public void FlashExit_BreaksUpload()
        {
            using (cStandIn dev = new cStandIn(Serial: true))
            {
                Dralerix d = dev.Open(dev.Rs232());
                cFlash.eState last = cFlash.eState.Init;
                bool exited = false;
                // FlashExit called from inside the Sending handler breaks the upload part way. The
                // last state is then expected to be ErrorBreak, with no fw.bin written.
                d.FlashEvent += (s, a) => { last = a.State; if (a.State == cFlash.eState.Sending) d.FlashExit(); };
                d.ExitFlashMode += (s, a) => exited = true;
                d.Flash(new cFlash.cFlashFile(Image(dev, 200000)));
                Assert.True(dev.Ui.Pump(() => exited, 20000));
                Assert.Equal(cFlash.eState.ErrorBreak, last);
                Assert.False(File.Exists(Path.Combine(dev.Dir, "fw.bin")));
            }
        }

        [Fact]
        public void Flash_EndsCommandAwaitingReply()
        {
            using (cStandIn dev = new cStandIn(Serial: true))
            {
                Dralerix d = dev.Open(dev.Rs232());
                // SIGSTOP freezes the device process, so the version command goes out but is never
                // answered.
                dev.Signal("STOP");
                cCommand waiting = cCommand.GetCmd(eCommandName.CMD_CFG_VERSION);
                d.Send(waiting);
                // Waiting until one frame is sent puts the command in flight before Flash, which
                // must then end it with ErrorTimeOut rather than leave it waiting.
                Assert.True(dev.Ui.Pump(() => d.Statistics.FramesSend == 1, 2000));
                bool exited = false;
                d.ExitFlashMode += (s, a) => exited = true;
                d.Flash(new cFlash.cFlashFile(Image(dev, 300)));
                Assert.Equal(eCommandStatus.ErrorTimeOut, waiting.Status);
                Assert.True(dev.Ui.Pump(() => exited, 10000));
                Assert.Equal(1 + 3, d.Statistics.FramesSend); // the version once, then the flash's three tries
            }
        }
    }
}
