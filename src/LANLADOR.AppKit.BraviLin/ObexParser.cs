/*
 * Receives files pushed over OBEX on a Bluetooth stream. The constructor opens the stream and runs
 * a polling loop until the stream closes or Dispose clears the loop flag. ReceiveData joins read
 * chunks into packets using the two-byte length after the opcode. HandleObexPacket answers each
 * opcode and writes PUT body bytes into a temporary file. On PUT end the temp file is moved to the
 * name from the first PUT's name header and reported through the file-offload callback. Transfer
 * status goes through a second callback. A fresh temp file is then opened for the next transfer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LANLADOR.AppKit.BTClassic.Enums;
using LANLADOR.AppKit.BTClassic.Interfaces;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Helpers;
using CommonServiceLocator;
using LANLADOR.AppKit.Core.Interfaces;
using Path = System.IO.Path;

namespace LANLADOR.AppKit.BraviLin
{
    public class ObexParser : IDisposable
    {
        private readonly IFileSaveInterface FileSaveInterface;
        private readonly ILogger Logger;
        /// <summary>
        /// Raised after each completed PUT with the saved file's name, path and elapsed time.
        /// </summary>
        private readonly EventHandler<FileOffloadedMessage> OnFileOffload;
        /// <summary>
        /// Raised with true on connect and on each PUT, and with false after a file completes.
        /// </summary>
        private readonly EventHandler<FileTransferStatusMessage> OnTransferStatusChanged;

        private readonly IBluetoothStream StreamToReadFrom;

        public static string FOCISDefaultImageName = "PREVIEW";

        /// <summary>
        /// Empty means no name has been read yet, so the next PUT packet is parsed for a name
        /// instead of written as body.
        /// </summary>
        public string FileName = "";
        /// <summary>
        /// Total packet length read from bytes 1 and 2 of the first chunk of a packet.
        /// </summary>
        private int ExpectedPacketLength;
        /// <summary>
        /// Open stream on the temporary file that receives body bytes of the current transfer.
        /// </summary>
        private Stream FileDataMemoryStream;

        private String FullFilePath = "";

        /// <summary>
        /// Times one file from its first PUT to its PUT end. The result is reported as TimeTaken.
        /// </summary>
        private Stopwatch OffloadWatch = new Stopwatch();

        /// <summary>
        /// True from a file's first PUT until its PUT end, so OffloadWatch starts only once per
        /// file.
        /// </summary>
        private bool RecievingFile;

        /// <summary>
        /// Buffer that joins chunks until a whole packet has arrived.
        /// </summary>
        private MemoryStream RecievedMemoryStream = new MemoryStream();
        private readonly Stopwatch RecieveStopWatch = new Stopwatch();
        private ReceiverState RxState;

        /// <summary>
        /// Restarted on every packet and non-empty read. It measures silence for the 5 second
        /// timeout.
        /// </summary>
        private readonly Stopwatch TransferTimeOutStopWatch = new Stopwatch();

        /// <summary>
        /// Loop flag for ProcessObexMessages. Dispose clears it.
        /// </summary>
        private bool Transfering;

        /// <summary>
        /// The constructor does not return until the read loop ends. Callers block for the whole
        /// connection, and an exception from packet handling propagates out of the constructor.
        /// </summary>
        public ObexParser(IBluetoothStream streamToReadFrom, EventHandler<FileOffloadedMessage> FileOffload,
            EventHandler<FileTransferStatusMessage> TransferStatusChanged)
        {
            OnFileOffload += FileOffload;
            OnTransferStatusChanged += TransferStatusChanged;
            Logger = ServiceLocator.Current.GetInstance<ILogger>();
            FileSaveInterface = ServiceLocator.Current.GetInstance<IFileSaveInterface>();
            StreamToReadFrom = streamToReadFrom;
            if (!StreamToReadFrom.IsOpen)
            {
                StreamToReadFrom.Open();
            }

            ProcessObexMessages();
        }

        private bool DeviceIsConnected => StreamToReadFrom.IsOpen;

        public void Dispose()
        {
            // Only stops the read loop at its next check. The stream and temp file are closed by
            // the loop's exit path.
            Transfering = false;
        }

        public int ExtractLengthFromArray(byte[] InputArray, int skip)
        {
            // Reads the two bytes at skip and skip+1 as an unsigned 16-bit value. With skip 1 this
            // is the OBEX packet length field after the opcode byte.
            return new StringIReader(true,
                ((char) InputArray[skip]).ToString() + ((char) InputArray[skip + 1]).ToString()).ReadUInt16();
        }

       public void ResetReceiver()
        {
            // Returns to Idle and starts an empty buffer so the next chunk begins a new packet.
            RxState = ReceiverState.Idle;
            RecievedMemoryStream.Dispose();
            RecievedMemoryStream = new MemoryStream();
        }

        private string ExtensionToLower(string FileName)
        {
            // Lower-cases only the extension, so "Scan01.CSV" becomes "Scan01.csv".
            return Path.ChangeExtension(FileName, Path.GetExtension(FileName).ToLower());
        }

        private string ExtractFileName(byte[] data)
        {
            try
            {
                // Based on OBEX header specification
                // HI=1
                var fileName = string.Empty;
                // Expects the name header id 1 at offset 8. Any other byte there leaves the name
                // empty.
                if (data[8].ToString().Equals("1"))
                {
                    // Big-endian length from bytes 9 and 10, for example 0x00 and 0x12 give 18.
                    var nameLength = (data[9] << 8) + data[10];
                    Logger.Information(string.Format("========= Found the Name HI byte={0}, nameLength={1} =========",
                        data[8], nameLength));
                    if (nameLength + 11 > data.Length)
                    {
                        // Reading still goes on after this log. An index past the end throws, and
                        // the catch returns an empty string.
                        Logger.Debug(string.Format("({0} + 11) > {1}... not enough data!!", nameLength, data.Length));
                    }
                    // Each character is two bytes, high byte first, starting at offset 11. A
                    // length of 18 reads up to 9 characters, ending early at a zero character.
                    for (var i = 0; i < nameLength - 1; i = i + 2)
                    {
                        var fileNameCharacter = (char) ((data[i + 11] << 8) + data[i + 12]);
                        if (fileNameCharacter == ((char) 0))
                        {
                            break;
                        }
                        fileName = fileName + fileNameCharacter;
                    }
                    Logger.Information("========= Retrieved file name " + fileName + " =========");
                    // A name without a dot is rejected and returns empty, so a later packet will
                    // be tried for the name.
                    if (!fileName.Contains("."))
                    {
                        return string.Empty;
                    }
                    // A rooted name or one with ".." is rejected, so the later Move cannot target
                    // outside a relative path.
                    if (!IsRelativeWithoutParentSegments(fileName.Trim()))
                    {
                        return string.Empty;
                    }
                }

                return fileName.Trim();
            }
            catch
            {
                return string.Empty;
            }
        }

        private static bool IsRelativeWithoutParentSegments(string name)
        {
            // Example: "Job/Route/a.csv" passes, while "/a.csv" and "Job/../a.csv" fail. Both
            // slash kinds count as separators.
            if (Path.IsPathRooted(name))
            {
                return false;
            }
            foreach (var segment in name.Split('/', '\\'))
            {
                if (segment.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }

        private void HandleObexPacket(byte[] Data)
        {
            // Every branch restarts the timeout and writes a reply before doing more work.
            var opCode = Data[0] & 0xff;

            Logger.Debug(string.Format("Received Packet size: {0}", Data.Length));


            switch (opCode)
            {
                case ObexDefines.OBEX_CONNECT:
                    TransferTimeOutStopWatch.Restart();
                    Logger.Debug("OBEX_CONNECT");
                    StreamToReadFrom.Write(ObexDefines.OBEX_CONNECT_RESPONSE_MSG);
                    Logger.Debug("OBEX_CONNECT_RESPONSE sent");
                    // Tells listeners a transfer has begun, and clears RecievingFile so the next
                    // PUT restarts OffloadWatch.
                    OnTransferStatusChanged?.Invoke(this,
                        new FileTransferStatusMessage() {FileTransfersInProcess = true});
                    RecievingFile = false;
                    break;

                case ObexDefines.OBEX_DISCONNECT:
                    TransferTimeOutStopWatch.Restart();
                    Logger.Debug("OBEX_DISCONNECT");
                    StreamToReadFrom.Write(ObexDefines.OBEX_DISCONNECT_RESPONSE_MSG);
                    Logger.Debug("OBEX_DISCONNECT_RESPONSE sent");

                    break;

                case ObexDefines.OBEX_PUT:
                    // A file transfer in process, we signal to leave Bluetooth on
                    OnTransferStatusChanged?.Invoke(this,
                        new FileTransferStatusMessage() {FileTransfersInProcess = true});
                    TransferTimeOutStopWatch.Restart();

                    // Only the first PUT of a file starts the timer. Later PUTs keep it running.
                    if (RecievingFile == false)
                    {
                        RecievingFile = true;
                        OffloadWatch.Restart();
                    }

                    Logger.Debug("OBEX_PUT");
                    StreamToReadFrom.Write(ObexDefines.OBEX_PUT_RESPONSE_MSG);
                    Logger.Debug("OBex_Put_Response Sent");
                    // Processing comes after the continue reply is written. An exception thrown
                    // here is logged in ProcessPacket and passed up.
                    ProcessPacket(Data);
                    break;

                case ObexDefines.OBEX_PUT_END:
                    TransferTimeOutStopWatch.Restart();
                    Logger.Debug("OBEX_PUTEND");
                    StreamToReadFrom.Write(ObexDefines.OBEX_PUT_END_RESPONSE_MSG);
                    Logger.Debug("OBEX_PUTEND_RESPONSE sent");
                    if (Data.Length != 0)
                    {
                        ProcessPacket(Data);
                    }
                    OffloadWatch.Stop();
                    RecievingFile = false;
                    // Disposing flushes and closes the temp file stream before Move relocates the
                    // file.
                    FileDataMemoryStream.Dispose();
                    Logger.Debug("Recieved File " + FullFilePath);

                    // The temp file gets the name from the name header. If no name was found,
                    // FileName is empty here.
                    FullFilePath = FileSaveInterface.Move(Path.Combine("Offloading", "InProcessOffload.tmp"), FileName);

                    OnFileOffload?.Invoke(this,
                        new FileOffloadedMessage
                        {
                            FileName = FileName,
                            FullFilePath = FullFilePath,
                            TimeTaken = OffloadWatch.ElapsedMilliseconds // In MS
                        }
                    );

                    OnTransferStatusChanged?.Invoke(this,
                        new FileTransferStatusMessage() {FileTransfersInProcess = false});
                    // Opens a new temp file for the next transfer. Its returned path is then
                    // cleared along with the name.
                    FileDataMemoryStream =
                        FileSaveInterface.CreateFile(Path.Combine("Offloading", "InProcessOffload.tmp"),
                            out FullFilePath);
                    FullFilePath = "";
                    FileName = "";
                    // Clears the packet buffer. ReceiveData's finally resets it again after this
                    // returns.
                    ResetReceiver();
                    break;

                default:
                    TransferTimeOutStopWatch.Restart();
                    Logger.Debug("Unhandled OBEX OpCode: OBEX_CONNECT_RESPONSE sent");
                    // Any other opcode, such as abort, gets the connect response bytes as its
                    // reply.
                    StreamToReadFrom.Write(ObexDefines.OBEX_CONNECT_RESPONSE_MSG);
                    break;
            }
        }

        private void ProcessObexMessages()
        {
            // Each pass reads once. An empty read sleeps 100 ms, so 5 seconds of silence is about
            // 50 empty passes.
            TransferTimeOutStopWatch.Restart();

            var numOfEmptyReads = 0;
            var lengthOfTransfer = 0;
            Transfering = true;

            // The temp file must exist before the first packet, since PUT body bytes are written
            // straight into it.
            FileDataMemoryStream =
                FileSaveInterface.CreateFile(Path.Combine("Offloading", "InProcessOffload.tmp"), out FullFilePath);

            while (Transfering)
            {
                // A closed stream ends the loop, as Dispose does through Transfering.
                if (!DeviceIsConnected)
                {
                    break;
                }

                var newData = StreamToReadFrom.ReadAllBytes();

                // Fires only if data has arrived since the last reset. It drops the partial file
                // and name and starts a fresh temp file. lengthOfTransfer is cleared only here, so
                // after any traffic each silence longer than 5 seconds triggers this once.
                if ((TransferTimeOutStopWatch.ElapsedMilliseconds > 5000) && (lengthOfTransfer > 0))
                {
                    Logger.Debug(string.Format("Transfer timed out (1): {0}ms > 5000 ms clearing the internal data",
                        TransferTimeOutStopWatch.ElapsedMilliseconds));

                    FileDataMemoryStream.Dispose();
                    FileDataMemoryStream =
                        FileSaveInterface.CreateFile(Path.Combine("Offloading", "InProcessOffload.tmp"),
                            out FullFilePath);


                    FileName = "";
                    lengthOfTransfer = 0;
                    ResetReceiver();
                }

                // Logs every non-empty read but only the first three empty reads in a row.
                if (((newData.Length == 0) && (numOfEmptyReads < 3)) || (newData.Length != 0))
                {
                    Logger.Debug("RecievedDataLength:" + newData.Length);
                }

                if (newData.Length != 0)
                {
                    TransferTimeOutStopWatch.Restart();
                    numOfEmptyReads = 0;
                    lengthOfTransfer++;
                    // Chunks go through ReceiveData in order. A packet-handling exception escapes
                    // here and ends the loop and the constructor.
                    ReceiveData(newData);
                }
                else
                {
                    numOfEmptyReads++;
                    Thread.Sleep(100);
                }
            }
            // Runs only when the loop exits normally. An exception leaves the temp stream open.
            FileDataMemoryStream.Dispose();
        }

        private void ProcessPacket(byte[] data)
        {
            try
            {
                string tempName = "";
                // The first PUT packet is used only for the name. Its body bytes are not written
                // to the file.
                if (FileName == "")
                {
                    tempName = ExtractFileName(data);
                    Logger.Debug("Extracted FileName=" + tempName);
                    if (tempName.Length > 0)
                    {
                        FileName = ExtensionToLower(tempName);
                    }
                }
                else
                {
                    // Uses the packet's declared length, not the array length. A packet of length
                    // 1006 writes 1000 bytes starting at offset 6, after the opcode, the length
                    // field and three more header bytes.
                    int length = ExtractLengthFromArray(data, 1);
                    length = length - 6;
                    FileDataMemoryStream.Write(data, 6, length);
                }
            }
            catch (Exception e)
            {
                Logger.Exception("OBEXParser: Failure in processPacket", e);
                throw;
            }
        }

        private void ReceiveData(byte[] bytes)
        {
            // A chunk that runs past the expected length is kept whole in this packet, and nothing
            // carries over to the next.
            switch (RxState)
            {
                // The first chunk of a packet must hold at least three bytes so that bytes 1 and 2
                // can give the length.
                case ReceiverState.Idle:
                    RecieveStopWatch.Restart();
                    RecievedMemoryStream.Write(bytes, 0, bytes.Length);

                    ExpectedPacketLength =
                        ExtractLengthFromArray(bytes, 1);
                    Logger.Debug(
                        string.Format(
                            "IDLE: Just read {0} bytes, expectedPacketLength? {1} memStreamLength? {2}",
                            bytes.Length, ExpectedPacketLength, RecievedMemoryStream.Length));

                    // Example: an expected length of 1006 with a first chunk of 990 bytes moves to
                    // InPacket. A following 16-byte chunk completes it.
                    RxState = RecievedMemoryStream.Length < ExpectedPacketLength
                        ? ReceiverState.InPacket
                        : ReceiverState.PacketComplete;
                    break;

                case ReceiverState.InPacket:
                    RecievedMemoryStream.Write(bytes, 0, bytes.Length);

                    Logger.Debug(
                        string.Format(
                            "InPacket: Just read {0} bytes, expectedPacketLength? {1} memStreamLength? {2}",
                            bytes.Length, ExpectedPacketLength, RecievedMemoryStream.Length));

                    RxState = RecievedMemoryStream.Length < ExpectedPacketLength
                        ? ReceiverState.InPacket
                        : ReceiverState.PacketComplete;
                    break;
            }

            // PacketComplete never persists, because the finally resets to Idle. So the switch has
            // no case for it.
            if (RxState == ReceiverState.PacketComplete)
            {
                var packet = RecievedMemoryStream.ToArray();
                RecieveStopWatch.Stop();
                Logger.Debug(string.Format("Received Packet size: {0} in {1} ms", packet.Length,
                    RecieveStopWatch.ElapsedMilliseconds));
                try
                {
                    HandleObexPacket(packet);
                }
                finally
                {
                    // Resetting in finally means a failed packet does not leave bytes that would
                    // corrupt the next one.
                    ResetReceiver();
                }
            }
        }
    }
}
