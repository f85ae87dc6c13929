/*
 * End-to-end tests of the Dralerix link over HTTP and RS232 against the device process, plus
 * in-memory tests of the command queue and frame coding. AssertVersionOver is shared by both
 * links. It sends CMD_CFG_VERSION through cStandIn.SendAndWait, then checks the reply, the
 * connection state and info, one Connected event, and the frame and speed statistics. Further
 * tests cover a wrong password, a NAK for an unknown command, time-outs followed by disconnect or
 * reconnect, queue ordering, and DecodeData results for intact, cut, damaged, empty and NAK
 * frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaRen.Comm;
using TorsaRen.Command;
using TorsaRen.Data;
using Xunit;

namespace TorsaRen.Tests
{
    public class LinkTests
    {
        static void AssertVersionOver(cStandIn dev, Dralerix d, string linkName)
        {
            int connected = 0;
            // Counting starts here, after Connect. The test expects exactly one Connected event
            // once the first command is answered.
            d.Connected += (s, a) => connected++;
            cCommand cmd = dev.SendAndWait(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
            Assert.Equal(eCommandStatus.Ok, cmd.Status);
            // The reply payload arrives as data_P_string, and the same text sets DeviceVersion.
            Assert.Equal("0.0.2.10", ((data_P_string)cmd.RcvData).Value);
            Assert.Equal(new Version("0.0.2.10"), d.DeviceVersion);
            Assert.Equal(eConnectionStatus.Ok, d.ConnectionStatus);
            Assert.StartsWith(linkName, d.ConnectionInfo);
            // The event may be delivered through the UI queue after the command completes, so the
            // queue is pumped for up to 1 s before counting.
            dev.Ui.Pump(() => connected > 0, 1000);
            Assert.Equal(1, connected);
            // Exactly one frame each way: Connect itself sent no frame, and the version command
            // needed no retry.
            Assert.Equal(1, d.Statistics.FramesSend);
            Assert.Equal(1, d.Statistics.FramesRcv);
            // Calc runs once a second over a 1 s window, so bytes sent just after a pass may drop out before
            // the next one, and the sent and the received bytes may show in different passes.
            dev.Ui.Pump(() => false, 500);
            // A second command after the half-second pause puts fresh bytes into the window. The
            // non-short-circuit & updates both flags on every check, and |= keeps each one true,
            // so tx and rx may turn true in different Calc passes within 1.5 s.
            dev.SendAndWait(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
            bool tx = false, rx = false;
            Assert.True(dev.Ui.Pump(() => (tx |= d.Statistics.TxSpeed > 0) & (rx |= d.Statistics.RxSpeed > 0), 1500), "no transfer speed");
        }

        [Fact]
        public void Http_VersionAndStatistics()
        {
            using (cStandIn dev = new cStandIn())
            {
                Dralerix d = dev.Open(cStandIn.Http(dev.HttpPort));
                AssertVersionOver(dev, d, "HTTP");
                // This HTTP link reports flashing as not possible, while the RS232 test expects
                // true.
                Assert.False(d.FlashPosible);
            }
        }

        [Fact]
        public void Rs232_VersionAndStatistics()
        {
            using (cStandIn dev = new cStandIn(Serial: true))
            {
                Dralerix d = dev.Open(dev.Rs232());
                AssertVersionOver(dev, d, "RS232");
                Assert.True(d.FlashPosible);
            }
        }

        [Fact]
        public void Http_WrongPassword_ErrorLoginPassword()
        {
            using (cStandIn dev = new cStandIn())
            {
                // "zle" differs from cStandIn.Password, so the device refuses the login. The
                // command still completes, the state becomes ErrorLoginPassword and no version is
                // stored.
                Dralerix d = dev.Open(cStandIn.Http(dev.HttpPort, "zle"));
                dev.SendAndWait(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
                Assert.Equal(eConnectionStatus.ErrorLoginPassword, d.ConnectionStatus);
                Assert.Null(d.DeviceVersion);
            }
        }

        [Fact]
        public void UnknownCommand_ErrorNAK()
        {
            using (cStandIn dev = new cStandIn())
            {
                dev.Open(cStandIn.Http(dev.HttpPort));
                // A read with id bytes 0x02, 0x01, 0x7F and empty data, which the device answers
                // with a NAK listing only NAK_NIEZNANA_KOMENDA.
                cCommand cmd = dev.SendAndWait(new cCommand(eCommandName.CMD_PARAM_READ, new sCid(0x02, 0x01, 0x7F), typeof(data_P_byte), new byte[0]));
                Assert.Equal(eCommandStatus.ErrorNAK, cmd.Status);
                Assert.Equal(new[] { cFrame.eNAKError.NAK_NIEZNANA_KOMENDA }, cmd.NAKError.ToArray());
            }
        }

        [Fact]
        public void Rs232_NoReply_TimeOutAndDisconnected()
        {
            using (cStandIn dev = new cStandIn(Serial: true))
            {
                Dralerix d = dev.Open(dev.Rs232());
                bool disconnected = false;
                d.Disconnected += (s, a) => disconnected = true;
                // A first answered command brings the link up, so the later silence is treated as
                // losing a live connection.
                dev.SendAndWait(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
                dev.Signal("STOP");
                // The 15 s allowance covers the retries. Three more frames are sent than received,
                // so the command is tried three times unanswered before it ends with ErrorTimeOut
                // and Disconnected fires.
                cCommand cmd = dev.SendAndWait(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), 15000);
                Assert.Equal(eCommandStatus.ErrorTimeOut, cmd.Status);
                Assert.True(dev.Ui.Pump(() => disconnected, 1000));
                Assert.Equal(3, d.Statistics.FramesSend - d.Statistics.FramesRcv);
                Assert.Equal(eConnectionStatus.NotConnect, d.ConnectionStatus);
            }
        }

        [Fact]
        public void Http_HostNotReached_ReconnectsEvery5s()
        {
            using (cStandIn dev = new cStandIn())
            {
                // FreePort returns a port it has just released, so nothing listens there and each
                // connect attempt fails.
                Dralerix d = dev.Open(cStandIn.Http(cStandIn.FreePort()));
                List<string> log = new List<string>();
                d.LogAdd += (s, a) => log.Add(a.LogText);
                DateTime start = DateTime.Now;
                cCommand cmd = dev.SendAndWait(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), 15000);
                Assert.Equal(eCommandStatus.ErrorTimeOut, cmd.Status);
                // The command fails after about one 5 s reconnect period; the 4.5 to 8 s range
                // leaves room for timing jitter.
                Assert.InRange((DateTime.Now - start).TotalSeconds, 4.5, 8);
                Assert.Contains("Reconnect (5 sec)", log);

                // Waits for the next "Połączenie zostało otwarte." entry before clearing, so the
                // log afterwards covers only the time after Disconnect.
                Assert.True(dev.Ui.Pump(() => log.Contains("Połączenie zostało otwarte."), 1000));
                log.Clear();
                d.Disconnect();
                // Six seconds is longer than one 5 s period, so a reconnect still scheduled after
                // Disconnect would have been logged.
                dev.Ui.Pump(() => false, 6000);
                Assert.DoesNotContain("Reconnect (5 sec)", log);
            }
        }

        [Fact]
        public void Queue_IfNotExistAndSendNow()
        {
            // Port 1 is only written into the config and Connect is never called, so the queue can
            // be inspected without anything being sent.
            TorsaRen.CFG.Static.mainConfig = cStandIn.Http(1);
            using (Dralerix d = new Dralerix())
            {
                cCommand first = cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), now = cCommand.GetCmd(eCommandName.CMD_FLASH_END);
                d.Send(first);
                // With true, a command is not added when an equal one is already queued. This
                // second CMD_CFG_VERSION is dropped, but CMD_FLASH_START with ID "x" is kept,
                // giving three entries once SendNow adds its own.
                d.Send(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), true);
                d.Send(cCommand.GetCmd(eCommandName.CMD_FLASH_START), true, "x");
                // SendNow puts its command at the head, ahead of those queued earlier.
                d.SendNow(now);
                Assert.Equal(3, d.CommandList.Count);
                Assert.Same(now, d.CommandList.GetFirstAndRemove());
                Assert.Same(first, d.CommandList.GetFirstAndRemove());
                Assert.Equal("x", d.CommandList.GetFirstAndRemove().ID);
            }
        }

        [Fact]
        public void Frame_Decode()
        {
            cFrame f;
            // Command bytes 1, 2, 3 and two data bytes, built into wire form and decoded back.
            byte[] data = new cFrame(1, 2, 3, new byte[] { 9, 8 }).BuildSendData();
            Assert.Equal(cFrame.eFrameCheckStatus.Ok, cFrame.DecodeData(data, out f));
            Assert.Equal(new byte[] { 1, 2, 3, 9, 8 }, new[] { f.Cmd1, f.Cmd2, f.Cmd3, f.Data[0], f.Data[1] });
            // A frame missing its last byte reports Error_Incomplete, not Error_Damaged.
            Assert.Equal(cFrame.eFrameCheckStatus.Error_Incomplete, cFrame.DecodeData(data.Take(data.Length - 1).ToArray(), out f));
            // Inverting every bit of byte 6 makes the frame check fail with Error_Damaged.
            data[6] ^= 0xFF;
            Assert.Equal(cFrame.eFrameCheckStatus.Error_Damaged, cFrame.DecodeData(data, out f));
            Assert.Equal(cFrame.eFrameCheckStatus.Error_Empty, cFrame.DecodeData(new byte[0], out f));

            // A frame with null data and one NAK code decodes as Error_NAK, yet f still receives
            // the same code list.
            cFrame nak = new cFrame(1, 2, 3, null);
            nak.NAK_Errors.Add(cFrame.eNAKError.NAK_POZA_ZAKRESEM);
            Assert.Equal(cFrame.eFrameCheckStatus.Error_NAK, cFrame.DecodeData(nak.BuildSendData(), out f));
            Assert.Equal(nak.NAK_Errors, f.NAK_Errors);
        }
    }
}
