/*
 * Sends and receives files over an ICom link with a YModem-style exchange using CRC16 packets.
 * YmodemTx sends each FileContainer as a block 0 header carrying the name and decimal length, then
 * 128- or 1024-byte data packets, then EOT. After the last file it sends an empty block 0.
 * YmodemRx does the reverse and stores the data in streams obtained from getfileStream. Both
 * methods are goto-driven state machines that share the abort flag, the timeout and retry limits,
 * the current file name and progress, and the event dispatcher. Progress goes to the dispatcher as
 * one-character glyphs plus empty events limited to one per second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using com.zalrenex.comport;
using com.zalrenex.wijilib;

/// ////////////////////////////////////////////////////////
/// Implementation de la version simple du protocole Y-modem
/// version modifiée pour émulateur Wijitrack :
/// - envoi de plusieurs fichiers dans la même connexion
/// - mode réception agrandi à 1024 (n'écrase plus le buffer)
/// ////////////////////////////////////////////////////////

namespace com.zalrenex.binary {

    public class YModemProtocol {
        internal const byte SOH = 0x01;    // info paquet taille 128 bytes
        internal const byte STX = 0x02;    // info paquet taille 1024 bytes
        internal const byte EOT = 0x04;    // fin de transmission
        internal const byte ACK = 0x06;    // accusé de reception
        internal const byte NAK = 0x15;    // négatif récéption
        internal const byte CAN = 0x18;    // envoi annulation de l'autre
        internal const byte SUB = 0x1A;    // copie fin de fichier (paquet 128 incomplet)
        internal const byte ESC = 0x1B;    // envoi annulation en cours par soi

        /// <summary>
        /// Five CAN bytes, written by the error and cancel paths of both transfer methods to make
        /// the peer abandon the transfer.
        /// </summary>
        internal static readonly byte[] CAN_SEQ = { CAN, CAN, CAN, CAN, CAN };
        /// <summary>
        /// The receiver writes this after a header and after EOT: it accepts what came and asks for
        /// the next part in CRC mode. The sender recognises it through its two-byte sequence
        /// window.
        /// </summary>
        internal static readonly byte[] ACKC_SEQ = { ACK, (byte) 'C' };    // réponse acknowledge et lettre de démarrage protocole CRC

        /// <summary>
        /// Every read and write goes through this link. A negative ReadByte result is treated as a
        /// timeout and ends the current read loop.
        /// </summary>
        private ICom _com;
        protected bool _sendOnly128Bytes;       // pour les périphériques moins performants qui ne supporte pas la taille de paquet 1024

        protected string _filePath;
        protected string _currentFile;
        /// <summary>
        /// Progress is kept on a 0 to 100 scale. It moves from 0 to 95 while a file's data flows,
        /// is set to 95 once that file ends, and becomes 100 only when the whole session succeeds.
        /// </summary>
        protected int _currentFileProgress;

        /// <summary>
        /// Counts the glyphs written so far. The counter is compared before it is incremented, so
        /// the glyph written at counts 0, 60, 120 and so on carries a CRLF.
        /// </summary>
        protected int _eventWritten;
        /// <summary>
        /// Holds the TickCount of the last empty event, with 0 meaning none has been sent yet.
        /// onEventOther and onEventReceive share it, so together they emit at most one event per
        /// second.
        /// </summary>
        protected int _lastSimpleEvent;

        /// <summary>
        /// Set by Abort and polled between reads. Both transfer methods clear it at entry and again
        /// before returning.
        /// </summary>
        protected bool _abortFileSendingReceiving;

        protected int _maxTimeOut = 5000;       // max delay timeout en ms
        protected int _maxErrors = 10;          // max errors & retry
        /// <summary>
        /// Used before block 0 writes, where it is added to the beforeWrite delay. Before data
        /// packets it replaces the beforeWrite delay.
        /// </summary>
        protected int _timeToWaitBeforeSend;    // en ms
        protected int _timeToWaitBeforeWrite;   // en ms
        protected IEventDispatcher _eventDispatcher;
        protected string _idEvent;

        /// /////////////////////////////////////////////////
        /// Constructeur
        /// /////////////////////////////////////////////////

        public YModemProtocol(ICom com) {
            _com = com;
        }

        public ICom Com => _com;

        public string FilePath {
            get => _filePath;
            set => _filePath = value;
        }

        public string CurrentFile => _currentFile;

        public int CurrentFileProgress => _currentFileProgress;

        /// /////////////////////////////////////////////////
        /// Monitor
        /// /////////////////////////////////////////////////
        public void setEventDispatcher(IEventDispatcher dispatcher, string idEvent) {
            // Before switching dispatchers, a closing CRLF is sent to the old dispatcher if more
            // than one glyph went to it. The glyph line therefore ends there, and the counters
            // restart for the new one.
            if (dispatcher != null && _eventWritten > 1) {
                _eventDispatcher?.AddOtherEvent(new BaseReadedTextEvent("\r\n", _idEvent));
            }
            _eventDispatcher = dispatcher;
            _idEvent = idEvent;
            _eventWritten = 0;
            _lastSimpleEvent = 0;
        }

        protected void onEventACK() {
            // Writes the '+' glyph. It is used for accepted packets, received requests and, in the
            // sender, a NAK answer to EOT.
            _eventDispatcher?.AddOtherEvent(new BaseReadedTextEvent("+" + (_eventWritten++ % 60 == 0 ? "\r\n" : ""), _idEvent));
        }

        protected void onEventNAK() {
            // Writes the '-' glyph, used when a packet or a header has to be sent again.
            _eventDispatcher?.AddOtherEvent(new BaseReadedTextEvent("-" + (_eventWritten++ % 60 == 0 ? "\r\n" : ""), _idEvent));
        }

        protected void onEventBadCom() {
            // Writes the '?' glyph for bytes or packets the receiver rejects.
            _eventDispatcher?.AddOtherEvent(new BaseReadedTextEvent("?" + (_eventWritten++ % 60 == 0 ? "\r\n" : ""), _idEvent));
        }

        protected void onEventCancel() {
            // Writes the '!' glyph whenever either side cancels or escapes.
            _eventDispatcher?.AddOtherEvent(new BaseReadedTextEvent("!" + (_eventWritten++ % 60 == 0 ? "\r\n" : ""), _idEvent));
        }

        protected void onEventOther() {
            if (_eventDispatcher != null) {
                // Unrecognised bytes produce an empty event at most once every 1000 ms of
                // TickCount, so noisy input cannot flood the dispatcher.
                if (_lastSimpleEvent == 0 || Environment.TickCount >= _lastSimpleEvent + 1000) {
                    _eventDispatcher.AddOtherEvent(new BaseReadedTextEvent("", _idEvent));
                    _lastSimpleEvent = Environment.TickCount;
                }
            }
        }

        protected void onEventReceive() {
            if (_eventDispatcher != null) {
                // Uses the same one-second limit and the same timestamp as onEventOther, so
                // receive activity and unrecognised bytes share a single rate.
                if (_lastSimpleEvent == 0 || Environment.TickCount >= _lastSimpleEvent + 1000) {
                    _eventDispatcher.AddOtherEvent(new BaseReadedTextEvent("", _idEvent));
                    _lastSimpleEvent = Environment.TickCount;
                }
            }
        }

        /// /////////////////////////////////////////////////
        /// Properties
        /// /////////////////////////////////////////////////

        public int TimeToWaitBeforeSend {
            get => _timeToWaitBeforeSend;
            set => _timeToWaitBeforeSend = value;
        }

        public int TimeToWaitBeforeWrite {
            get => _timeToWaitBeforeWrite;
            set => _timeToWaitBeforeWrite = value;
        }

        public bool LimitSendFilesTo128BytesPackets {
            get => _sendOnly128Bytes;
            set => _sendOnly128Bytes = value;
        }

        public int MaxTimeOut { 
            get => _maxTimeOut;
            set => _maxTimeOut = value;
        }

        public int MaxErrors { 
            get => _maxErrors;
            set => _maxErrors = value;
        }

        /// /////////////////////////////////////////////////
        /// Abort
        /// /////////////////////////////////////////////////
        public void Abort() {
            // Only raises the flag. The running transfer notices it after the current read returns
            // or times out, which can take up to MaxTimeOut ms, and then leaves through its cancel
            // path.
            _abortFileSendingReceiving = true;
        }

        /// /////////////////////////////////////////////////
        /// Action before write
        /// /////////////////////////////////////////////////
        public void beforeWrite() {
            // Called before most writes to give slow devices time between bytes. A value of zero
            // or less means no delay.
            if (_timeToWaitBeforeWrite > 0) {
                Thread.Sleep(_timeToWaitBeforeWrite);
            }
        }

        /// /////////////////////////////////////////////////
        /// YModem send file method
        /// /////////////////////////////////////////////////
        public virtual codesRetour YmodemTx(List<FileContainer> fileStreams) {
            // Runs a send that waits for the receiver's 'C' itself and discards the count of files
            // sent.
            int dummy;
            return YmodemTx(fileStreams, false, out dummy);
        }

        /// <summary>
        /// Each file follows the same cycle: build block 0, wait for 'C', send block 0, wait for
        /// ACK then 'C', send the data packets, send EOT, and wait for ACK then 'C' again. Once the
        /// list is exhausted, an empty block 0 acknowledged by ACK gives Z_OK. hasReceivedC lets a
        /// caller that already consumed the receiver's 'C' skip the first wait. filesSent holds the
        /// 1-based index of the last file whose data was fully written, and it is set just before
        /// its EOT.
        /// </summary>
        public virtual codesRetour YmodemTx(List<FileContainer> fileStreams, bool hasReceivedC, out int filesSent) {
            bool networkCancel = false;
            int t = Environment.TickCount;
            _abortFileSendingReceiving = false;
            int n;
            int c;
            int timeout = 0;
            int errorCount = 0;
            int fileNb = 0;
            filesSent = 0;

            // An empty or null list returns Z_OK without exchanging anything on the link.
            if (fileStreams == null || fileStreams.Count == 0) {
                return codesRetour.Z_OK;
            }

            int fileStreamsIndex = 0;
            FileContainer currentFile;
            string filename;

            // A window over the last two bytes received, so that ACK followed by 'C' can be
            // detected across two separate reads.
            byte[] sequence = new byte[2];
            // Holds one packet at a time: 3 header bytes, up to 1024 data bytes and 2 CRC bytes,
            // which is 1029 at most.
            byte[] sendBuffer = new byte[4096];
            int sendBufferIndex = 0;
            _currentFile = string.Empty;
            _currentFileProgress = 0;
            codesRetour response = codesRetour.Z_ERROR;

            // A goto to this label re-enters the while loop, which picks the next file in the list
            // or builds the closing empty block 0.
            net_send_nextfile:
            while (true) {
                sendBufferIndex = 0;
                ushort crc;
                long fileLeft, fileLength;
                Stream fileStream;
                // fileNb is the 1-based position of the current file. A MemoryStream is rewound
                // first, so content written into it earlier is sent from its start.
                if (fileStreams.Count > fileStreamsIndex) {
                    currentFile = fileStreams[fileStreamsIndex++];
                    fileNb = fileStreamsIndex;
                    filename = currentFile.Filename;
                    fileStream = currentFile.Stream;
                    if(fileStream is MemoryStream) {
                        ((MemoryStream)fileStream).Seek(0, SeekOrigin.Begin);
                    }
                    fileLength = fileStream.Length;
                    fileLeft = fileLength;
                } else {
                    currentFile = null;
                    filename = null;
                    fileStream = null;
                    fileLength = fileLeft = 0;
                }

                /// Send Block 0 to send file informations (or close packet if already emptied)
                sendBuffer[sendBufferIndex++] = SOH;    //128 => SOH / 1024 => STX
                sendBuffer[sendBufferIndex++] = 0x00;   //packet number
                sendBuffer[sendBufferIndex++] = 0xff;   //0xff - packet number = complement de paquet
                // The name is written, then a NUL, then the length in decimal. For example,
                // "a.txt" of 300 bytes gives 'a','.','t','x','t',0,'3','0','0', followed by zero
                // padding.
                if (filename != null && fileStream != null) {
                    /// filename then 0x00 then filesize
                    Array.Copy(ObjectConverter.convertToByteArray(filename), 0, sendBuffer, sendBufferIndex, filename.Length);
                    sendBufferIndex += filename.Length;
                    sendBuffer[sendBufferIndex++] = 0x00;

                    byte[] tmpBytes = ObjectConverter.convertToByteArray(fileLength.ToString());
                    Array.Copy(tmpBytes, 0, sendBuffer, sendBufferIndex, tmpBytes.Length);
                    sendBufferIndex += tmpBytes.Length;
                }
                // Block 0 is always padded to 128 data bytes, which makes it 133 bytes long with
                // its CRC.
                while (sendBufferIndex < 128 + 3) {
                    sendBuffer[sendBufferIndex++] = 0x00;
                }
                // The CRC covers the 128 data bytes starting at index 3 and is stored high byte
                // first.
                crc = ByteUtilities.CRC16C_Calc(0, sendBuffer, 3, 128);
                sendBuffer[sendBufferIndex++] = (byte)((crc >> 8) & 0xff);   //CRC16
                sendBuffer[sendBufferIndex++] = (byte)(crc & 0xff);

                // Each round adds MaxTimeOut and reads until one read times out. The 25000 ms cap
                // ends the wait first with the defaults: the sixth round brings timeout to 30000,
                // which fails the loop test, so there are six waits of about 5 s each before the
                // error path.
                timeout = 0;
                do {
                    timeout += MaxTimeOut;
                    errorCount = 0;
                    if (_abortFileSendingReceiving)
                        goto net_send_error;

                    Console.WriteLine("Send request YModem " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

                    if (hasReceivedC) {
                        // reset send packet request
                        hasReceivedC = false;
                        // simulate => ACK + C
                        onEventACK();
                        goto net_send_request;
                    }

                    //wait for response
                    while ((n = _com.ReadByte(MaxTimeOut)) >= 0) {
                        errorCount++;
                        // A 'C' means the receiver wants CRC mode, so block 0 is sent.
                        if (n == 'C') {                 //switch to CRC mode
                            onEventACK();
                            goto net_send_request;
                        }
                        else if (n == ESC) {            //escape for other side
                            onEventCancel();
                            goto net_send_esc;
                        }
                        else if (n == CAN || n == NAK) {     //send was refused
                            onEventCancel(); networkCancel = true;
                            goto net_send_error;
                        }
                        else {
                            onEventOther();
                        }
                        if (_abortFileSendingReceiving)
                            goto net_send_error;
                    }
                    if (timeout > (_maxErrors * MaxTimeOut))
                        goto net_send_error;
                } while (timeout <= 25 * 1000); // 5s temps de base, plus 5s quand le delai pour l'envoi est mis à 5s aussi
                // Reached only when the waiting rounds run out without a 'C'.
                goto net_send_error;

                // loop in case of back and forth file transfert for 1 packet returns ...
                net_send_request:
                while (true) { 
                    // Both delays apply here, one after the other: TimeToWaitBeforeSend first,
                    // then TimeToWaitBeforeWrite.
                    if (_timeToWaitBeforeSend > 0) {
                        Thread.Sleep(_timeToWaitBeforeSend);
                    }
                    beforeWrite();

                    Console.WriteLine("Send main packet YModem (block 0) " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

                    _com.Write(sendBuffer, 0, sendBufferIndex);
                    timeout = 0;

                    // Clearing the window stops an ACK left over from an earlier exchange from
                    // pairing with a new 'C'.
                    sequence[1] = 0;
                    do {
                        timeout += MaxTimeOut;
                        errorCount = 0;
                        if (_abortFileSendingReceiving)
                            goto net_send_error;
                        while ((c = _com.ReadByte(MaxTimeOut)) >= 0) {
                            errorCount++;
                            sequence[0] = sequence[1];
                            sequence[1] = (byte) (c & 0xff);

                            // For the closing empty block 0, any ACK ends the session with
                            // success.
                            if (sequence[1] == ACK && filename == null) {
                                onEventACK();
                                goto net_send_ok;
                            }
                            else if (sequence[0] == ACK && sequence[1] == 'C') {
                                onEventACK();
                                OnFileSending(currentFile, fileLength);
                                goto net_send_file;
                            } else if (sequence[1] == NAK || sequence[1] == 'C') {
                                onEventNAK();
                                goto net_send_request; // restart protocol
                            } else if (sequence[1] == ESC) {
                                onEventCancel(); networkCancel = true;
                                goto net_send_esc;
                            } else if (sequence[1] == CAN) {       //send was refused
                                onEventCancel(); networkCancel = true;
                                goto net_send_error;
                            } else {
                                onEventOther();
                            }
                        }
                    } while (timeout < (_maxErrors * MaxTimeOut));
                    break;
                }
                goto net_send_error;

                // A goto to this label builds the next data packet. Packet numbers in
                // sendBuffer[1] continue from block 0's 0, so the first data packet is 1, and 255
                // wraps to 0.
                net_send_file:
                while (true) {
                    if (filename != null && fileStream != null) {
                        sendBufferIndex = 3;
                        if (fileLeft != 0) {
							// A packet carries 1024 bytes (STX) while at least 1024 remain and
							// 128-byte packets are not forced; otherwise it carries 128 bytes
							// (SOH). A 1300-byte file goes out as 1024, 128, 128, and then 20
							// bytes padded with 108 SUB bytes.
							if (fileLeft < 1024 || _sendOnly128Bytes) {
								sendBuffer[0] = SOH;
								if (fileLeft < 128) {
									fileStream.Read(sendBuffer, sendBufferIndex, (int) fileLeft); //128 - reste du fichier
									sendBufferIndex += (int) fileLeft;
									while (sendBufferIndex < 128 + 3) {
										sendBuffer[sendBufferIndex++] = SUB; //remplissage du fichier
									}
									fileLeft = 0;
								} else {
									fileStream.Read(sendBuffer, sendBufferIndex, 128); //128 - reste du fichier
									sendBufferIndex += 128;
									fileLeft -= 128;
								}
								// The CRC covers all 128 data bytes, including any SUB padding.
								crc = ByteUtilities.CRC16C_Calc(0, sendBuffer, 3, 128);
							} else {
								sendBuffer[0] = STX;
								fileStream.Read(sendBuffer, 3, 1024); //1024 - reste du fichier
								sendBufferIndex += 1024;
								fileLeft -= 1024;
								crc = ByteUtilities.CRC16C_Calc(0, sendBuffer, 3, 1024);
							}
                            sendBuffer[1] = (byte) ((sendBuffer[1] + 1) & 0xff);
                            // The complement byte lets the receiver check the packet number.
                            sendBuffer[2] = (byte) ~sendBuffer[1];

                            sendBuffer[sendBufferIndex++] = (byte) ((crc >> 8) & 0xff); //CRC16
                            sendBuffer[sendBufferIndex++] = (byte) (crc & 0xff);

                            // A NAK jumps back here and resends the same buffer unchanged. Before
                            // writing, bytes already waiting are read with 5 ms reads and dropped,
                            // so a stale reply is not taken as the answer to this packet.
                            net_send_packet:
                            // avoid to send main packet when a back and forth file transfert occurs for 1 packet returns
                            while ((c = _com.ReadByte(5)) >= 0) {
                                onEventOther();
                            }
                            timeout = 0;
                            // Before data packets, TimeToWaitBeforeSend replaces the beforeWrite
                            // delay rather than adding to it.
                            if (_timeToWaitBeforeSend > 0) {
                                Thread.Sleep(_timeToWaitBeforeSend);
                            } else {
                                beforeWrite();
                            }

                            _com.Write(sendBuffer, 0, sendBufferIndex);
                            do {
                                if (_abortFileSendingReceiving) goto net_send_error;
                                // ask for ACK and send next packet
                                timeout += MaxTimeOut;
                                while ((c = _com.ReadByte(MaxTimeOut)) >= 0) {
                                    if (_abortFileSendingReceiving) goto net_send_error;
                                    if (c == NAK) {
                                        onEventNAK();
                                        goto net_send_packet;
                                    }
                                    else if (c == ACK) {
                                        onEventACK();
                                        // Progress here is the percentage of the file already
                                        // acknowledged. For a 1300-byte file after the first
                                        // packet, 100*1024/1300 = 78, which the hook stores as 74.
                                        // A zero-length file never reaches this line, because
                                        // fileLeft starts at 0.
                                        OnFileSendingPart(currentFile, 100L * (fileLength - fileLeft) / fileLength);
                                        goto net_send_file;
                                    }
                                    else if (c == ESC) {
                                        onEventCancel();
                                        goto net_send_esc;
                                    }
                                    else if (c == CAN) {
                                        onEventCancel(); networkCancel = true;
                                        goto net_send_error;
                                    }
                                    else {
                                        onEventOther();
                                    }
                                }
                            } while (timeout < (_maxErrors * MaxTimeOut));
                            goto net_send_error;
                        }

                        // Reached once fileLeft is 0, including for a zero-length file that sends
                        // no data packets. EOT is sent again after each NAK.
                        net_send_separator:
                        while (true) { // loop in case of back and forth transfert for one packet
                            // empty filestream
                            if (fileNb > filesSent) {
                                // increment status
                                filesSent = fileNb;
                            }
                            timeout = 0;

                            beforeWrite();
                            _com.WriteByte(EOT);

                            // The window is cleared so the ACK that answered the last data packet
                            // cannot pair with a later 'C'.
                            sequence[1] = 0;
                            do {
                                if (_abortFileSendingReceiving) goto net_send_error;
                                timeout += MaxTimeOut;
                                while ((c = _com.ReadByte(MaxTimeOut)) >= 0) {
                                    sequence[0] = sequence[1];
                                    sequence[1] = (byte)(c & 0xff);

                                    if (_abortFileSendingReceiving) goto net_send_error;
                                    if (sequence[1] == NAK) { // back and forth transfert => restart requesting new packet
                                        onEventACK();
                                        goto net_send_separator;
                                    }
                                    else if (sequence[0] == ACK && sequence[1] == 'C') {
                                        onEventACK();
                                        OnFileSent(currentFile, fileLength);
                                        goto net_send_nextfile;
                                    }
                                    else if (sequence[1] == ESC) {
                                        onEventCancel();

                                        goto net_send_esc;
                                    }
                                    else if (sequence[1] == CAN) {
                                        onEventCancel();
                                        networkCancel = true;

                                        goto net_send_error;
                                    }
                                    else {
                                        onEventOther();
                                    }
                                }
                            } while (timeout < (_maxErrors * MaxTimeOut));
                            break;
                        }
                        goto net_send_error;
                    }
                    break;
                }
                break;
            }

            // Reached only after the closing empty block 0 has been acknowledged.
            net_send_ok:
            {
                response = codesRetour.Z_OK;
            }
            goto net_send_end;

            // Timeouts, aborts and refusals all end here. Five CAN bytes are written, then CR and
            // LF, each after the beforeWrite delay. The result is Z_CANCELDEVICE when the peer
            // caused the stop and Z_CANCEL otherwise.
            net_send_error:
            {
                beforeWrite();
                _com.Write(CAN_SEQ, 0, CAN_SEQ.Length);
                beforeWrite();
                _com.WriteByte(0x0D);
                beforeWrite();
                _com.WriteByte(0x0A);
                response = codesRetour.Z_CANCEL;
                if(networkCancel) response = codesRetour.Z_CANCELDEVICE;
                goto net_send_end;
            }

            // Nothing is written on ESC. The result is Z_ESCDEVICE when networkCancel was set and
            // Z_ESC otherwise.
            net_send_esc:
            {
                response = codesRetour.Z_ESC;
                if(networkCancel) response = codesRetour.Z_ESCDEVICE;
            }

            net_send_end:

            _abortFileSendingReceiving = false;
            // All cancel and escape results share one hook. Only Z_OK changes the progress,
            // setting it to 100.
            switch(response)
            {
	            case codesRetour.Z_ERROR: OnFileSendReceiveError(); break;
	            case codesRetour.Z_OK: OnFileSendReceiveCompleted(); break;
	            case codesRetour.Z_CANCEL: OnFileSendReceiveCanceled(); break;
	            case codesRetour.Z_CANCELDEVICE: OnFileSendReceiveCanceled(); break;
	            case codesRetour.Z_ESC: OnFileSendReceiveCanceled(); break;
	            case codesRetour.Z_ESCDEVICE: OnFileSendReceiveCanceled(); break;
            };

            return response;
        }

        private void OnFileSendReceiveCanceled() {
        }

        private void OnFileSendReceiveCompleted() {
            // Marks the whole session as complete.
            _currentFileProgress = 100;
        }

        private void OnFileSendReceiveError() {
        }

        private void OnFileSent(FileContainer currentFile, long fileLength) {
            // Progress stays at 95 between the end of one file and the start of the next, or until
            // the session completes.
            _currentFileProgress = 95;
        }

        private void OnFileSendingPart(FileContainer currentFile, long p) {
            // Scales a 0 to 100 percentage into 0 to 95, leaving the last 5 for the end of the
            // file. For example, 78 becomes 74.
            _currentFileProgress = (int) (p * .95);
        }

        private void OnFileSending(FileContainer currentFile, long fileLength) {
            // Records the name from the container and restarts progress for the new file.
            _currentFile = currentFile.Filename;
            _currentFileProgress = 0;
        }

        /// <summary>
        /// Méthode à ré-écrire pour autoriser la fermeture en bloc sous certaines conditions
        /// la méthode closeFileStream est appellée à la fin de l'envoi ou réception des fichiers
        /// </summary>
        /// <param name="fileStreams">la list des flux et des fichiers</param>
        protected virtual void closeFileStreams(List<FileContainer> fileStreams) {
            // Closes and disposes every non-null stream in the list and clears the reference. A
            // later getfileStream call for the same index then creates a new stream instead of
            // reusing a closed one.
            if(fileStreams.Count > 0) {
                foreach (var container in fileStreams) {
                    if (container.Stream != null) {
                        container.Stream.Close();
                        container.Stream.Dispose();
                        container.Stream = null;
                    }
                }
            }
        }

        /// /////////////////////////////////////////////////
        /// YModem receive file method
        /// /////////////////////////////////////////////////
        public virtual codesRetour YmodemRx(List<FileContainer> fileStreams) {
            // Runs a receive with a null alreadyReceived argument.
            return YmodemRx(fileStreams, null);
        }

        /// <summary>
        /// The outer for loop sends a request ('C') and then reads block 0. A header with a name
        /// opens a stream through getfileStream, is answered with ACK and 'C', and is followed by
        /// data packets until EOT. After EOT, fileNb advances and the next block 0 is read. An
        /// empty block 0 ends the session with Z_OK. Running out of retries ends in the cancel
        /// path.
        /// </summary>
        public virtual codesRetour YmodemRx(List<FileContainer> fileStreams, string alreadyReceived) {
            bool networkCancel = false;
            int t = Environment.TickCount;
            _abortFileSendingReceiving = false;
            // This copy of MaxTimeOut is used only to decide when to log a long silence between
            // packets.
            int systemMaxTimeOut = MaxTimeOut;
            FileContainer container = null;
            
            // crc holds three different values in turn: the expected packet length (133 or 1029),
            // the computed CRC, and the number of data bytes to write.
            ushort crc = 0xFFFF;
            // The number of the last accepted packet. It is set to 0 from the header, so the first
            // data packet expected is 1.
            byte packetNum = 0xFF;
            byte[] sendBuffer = new byte[4096];
            int sendBufferIndex = 0;
            codesRetour response;
            // lastBadNumber is reused as the filename length, the index into the size digits, and
            // the buffer index before each bulk read.
            int tester, n, lastBadNumber, lastPacket, lastPacketCount;
            int attemptNb = 0;
            ulong fileLength = 0;
            long fileLeft = 0;
            Stream fileStream = null;
            int newPacketNum;
            int fileNb = 0;
            _currentFile = string.Empty;
            _currentFileProgress = 0;
            response = codesRetour.Z_ERROR;

            // tester counts retries down from _maxErrors. Every good header or packet resets it,
            // so the limit applies to consecutive failures only. When it runs out, the loop exits
            // straight into net_receive_cancel.
            for (tester = _maxErrors; tester-- != 0;) {
                /// Send C and wait for Block 0
                beforeWrite();
                // Once at least one file has been received, a retry sends ACK with 'C' instead of
                // 'C' alone, acknowledging the previous EOT again.
                if(fileNb > 0 && tester != _maxErrors) _com.Write(ACKC_SEQ); else _com.WriteByte((byte) 'C');

                sendBufferIndex = 0;
                while (true) {
                    if (_abortFileSendingReceiving) {
                        goto net_receive_cancel;
                    }

                    n = MaxTimeOut;
                    // The first byte is awaited for MaxTimeOut and each following byte for 1000
                    // ms. The first byte sets the expected length: SOH gives 133 and STX gives
                    // 1029.
                    while ((newPacketNum = _com.ReadByte(n)) >= 0) {
                        if (sendBufferIndex == 0) {
                            n = 1000;
                            if (newPacketNum == SOH) { crc = 128+5; // 128 + infos packet
                            }
                            else if (newPacketNum == STX) { crc = 1024+5; // 1024 + infos packet
                            }
                            else if (newPacketNum == CAN) { onEventCancel(); networkCancel = true; goto net_receive_cancel;
                            }
                            else if (newPacketNum == ESC) { onEventCancel(); networkCancel = true; goto net_receive_esc;
                            }
                            else if (newPacketNum == 'C') { attemptNb++;
                                if (tester > 1) {
                                    if (fileNb <= 0) goto net_receive_esc;
                                    goto net_receive_ok;
                                }
                                onEventBadCom();
                            }
                            else { onEventBadCom();
                                continue;
                            }
                        }
                        onEventReceive();                                 // comm dispatch event
                        sendBuffer[sendBufferIndex++] = (byte)(newPacketNum & 0xff);

                        if (sendBufferIndex == crc) // found packets
                            goto net_receive_response;

                        if (_abortFileSendingReceiving) {
                            goto net_receive_cancel;
                        }
                    }
                    // loop request block 0
                    goto net_receive_request;

                    // code handle response
                    net_receive_response:
                    fileLeft = 0;
                    // A header must be packet 0 with a complement byte of 0xFF.
                    if (sendBuffer[1] != 0 || sendBuffer[2] != 0xff) {          // not block 0
                        onEventBadCom();
                        goto net_receive_request;
                    }

                    // The data length is the total minus 5 (3 header bytes and 2 CRC bytes), so a
                    // 133-byte block checks 128 bytes.
                    crc = ByteUtilities.CRC16C_Calc(0, sendBuffer, 3, sendBufferIndex - 5);// Check CRC
                    if (sendBuffer[sendBufferIndex - 2] != ((crc >> 8) & 0xff)) {
                        onEventBadCom();
                        goto net_receive_request;
                    }
                    if (sendBuffer[sendBufferIndex - 1] != (crc & 0xff)) {
                        onEventBadCom();
                        goto net_receive_request;
                    }

                    // An empty name ends the session. ACK is sent, then for up to 2 s another ACK
                    // is sent about every 150 ms until any byte arrives, so a sender that missed
                    // the first ACK still sees one. The break leads to net_receive_ok.
                    if (sendBuffer[3] == 0) { // no more block 0, response to close file
                        beforeWrite();
                        _com.WriteByte(ACK);

                        System.DateTime dt = DateTime.Now;
                        dt = dt.AddMilliseconds(2000);
                        while (dt > DateTime.Now) {
                            Thread.Sleep(50);
                            if (_com.ReadByte(5) >= 0) {
                                break;
                            }
                            _com.WriteByte(ACK);
                            Thread.Sleep(100);
                        }
                        // fin de la transmission des fichiers
                        break;
                    } else { // reception d'un nouveau fichier
                        // calculate filename length
                        int packetEnd = sendBufferIndex - 2;
                        // The filename length is found by scanning to the first NUL, never past
                        // the CRC bytes.
                        lastBadNumber = 0;
                        while (3 + lastBadNumber < packetEnd && sendBuffer[3 + lastBadNumber] != 0) lastBadNumber++;
                        // extract name
                        string filename = new System.Text.ASCIIEncoding().GetString(
                            sendBuffer, 3, lastBadNumber);
                        // The header is mapped to the list entry at index fileNb, so the first
                        // file goes to entry 0, the second to entry 1, and so on.
                        container = getfileStream(fileStreams, filename, fileNb);
                        fileStream = container.Stream;
                        // extract filesize
                        sendBufferIndex = 3 + lastBadNumber + 1;
                        lastBadNumber = 0;

                        fileLength = 0;
                        // Only decimal digits are used, and other characters are skipped. The
                        // length stops growing once one more digit could overflow a long. A space
                        // after the first character ends the length; for example, "1234 567"
                        // gives 1234.
                        while (sendBufferIndex + lastBadNumber < packetEnd && sendBuffer[sendBufferIndex + lastBadNumber] != 0) {
                            if (sendBuffer[sendBufferIndex + lastBadNumber] >= '0' && sendBuffer[sendBufferIndex + lastBadNumber] <= '9'
                                && fileLength <= (ulong) (long.MaxValue - 9) / 10) 
                                fileLength = fileLength * 10 + (ulong) (sendBuffer[sendBufferIndex + lastBadNumber] - '0');
                            else if (sendBuffer[sendBufferIndex + lastBadNumber] == ' ' && lastBadNumber > 0)
                                break;
                            lastBadNumber++;
                        }

                        // fileLeft counts the bytes still to be written, so padding beyond the
                        // announced size is never stored.
                        fileLeft = (long) fileLength;

                        OnFileReceiving(container, fileLeft);
                        t = Environment.TickCount;
                        packetNum = sendBuffer[1];

                        // Retries are reset, and ACK with 'C' accepts the header and asks for data
                        // in CRC mode.
                        tester = _maxErrors;
                        beforeWrite();
                        _com.Write(ACKC_SEQ, 0, 2);
                        sendBufferIndex = 0;
                        // go on with packet receiving and writing for file
                        goto net_receive_fileloop;

                    }

                    // code reception packet
                    net_receive_file:
                    if (_abortFileSendingReceiving) {
                        goto net_receive_cancel;
                    }
                    // A repeat of the last accepted number means the ACK was lost, so the packet
                    // is acknowledged again without being written. A repeated block 0 with nothing
                    // written yet is handled as a new header and opened again at the same index.
                    if (sendBuffer[1] == packetNum && sendBuffer[2] == (byte) ~sendBuffer[1]) {
                        // Unexpected return to send block 0 => if more than one packet close file
                        if (packetNum == 0 && (long) fileLength - fileLeft == 0) {
                            goto net_receive_response;
                        } else {
                            goto net_receive_endpacket;
                        }
                    }
                    else if (sendBuffer[1] != (byte) ((packetNum + 1) & 0xff) || sendBuffer[2] != (byte) ~sendBuffer[1]) {
                        onEventBadCom();
                        goto net_receive_nextpacket;
                    }

                    // Check CRC
                    crc = ByteUtilities.CRC16C_Calc(0, sendBuffer, 3, sendBufferIndex - 5);
                    if (sendBuffer[sendBufferIndex - 2] != ((crc >> 8) & 0xff)) {
                        onEventBadCom();
                        goto net_receive_nextpacket;
                    }
                    if (sendBuffer[sendBufferIndex - 1] != (crc & 0xff)) {
                        onEventBadCom();
                        goto net_receive_nextpacket;
                    }
                    onEventACK();

                    // At most fileLeft bytes are written. For a 1300-byte file sent as 1024, 128,
                    // 128 and 128, the last packet writes only 20 bytes.
                    if (fileLeft < sendBufferIndex - 5)
                        crc = (ushort)(fileLeft & 0xffff);
                    else
                        crc = (ushort)((sendBufferIndex - 5) & 0xffff);
                    fileStream.Write(sendBuffer, 3, crc);
                    fileLeft -= crc;
                    // A zero-length file reports 100 so that no division by zero occurs.
                    OnFileReceivingPart(container, fileLength > 0 ? (int) ((100L * ((long) fileLength - fileLeft)) / (long) fileLength) : 100);

                    // A good or repeated packet ends here: its number is recorded, retries are
                    // reset and ACK is sent.
                    net_receive_endpacket:
                    t = Environment.TickCount;
                    packetNum = sendBuffer[1];
                    tester = _maxErrors;

                    beforeWrite();
                    _com.WriteByte(ACK);
                    sendBufferIndex = 0;
                    goto net_receive_fileloop;

                    // Each failure uses up one retry, and reaching 0 means cancel. Otherwise a NAK
                    // asks for the packet again and the buffer is cleared.
                    net_receive_nextpacket:
                    if (tester-- == 0) {
                        goto net_receive_cancel;
                    }
                    beforeWrite();
                    _com.WriteByte(NAK);
                    sendBufferIndex = 0;

                    // Waits for the first byte of the next packet, for MaxTimeOut at first and
                    // then 1000 ms per byte.
                    net_receive_fileloop:
                    // si le networkCancel arrive à ce moment => erreur !
                    if (_abortFileSendingReceiving) {
                        goto net_receive_cancel;
                    }
                    lastPacket = Environment.TickCount;
                    n = MaxTimeOut; // delay initialisation time
                    while ((newPacketNum = _com.ReadByte(n)) >= 0) {
                        if (sendBufferIndex == 0) {
                            n = 1000;
                            if (newPacketNum == SOH) {
                                crc = 128+5;
                            }
                            else if (newPacketNum == STX) {
                                crc = 1024+5;
                            }
                            else if (newPacketNum == EOT) {
                                onEventACK();
                                goto net_receive_if_restart;
                            }
                            else if (newPacketNum == CAN) {
                                onEventCancel(); networkCancel = true;
                                goto net_receive_cancel;
                            }
                            else if (newPacketNum == ESC) {
                                onEventCancel(); networkCancel = true;
                                goto net_receive_esc;
                            }
                            else {
                                onEventBadCom();
                                continue;
                            }
                        }
                        // After the first byte, _com.Read is asked for the rest of the packet,
                        // passing the current wait n. The loop continues only while each read adds
                        // bytes. A read that adds nothing before the packet is full leads to a
                        // NAK.
                        sendBuffer[sendBufferIndex++] = (byte) (newPacketNum & 0xff);
                        onEventReceive();
                        do {
                            lastBadNumber = sendBufferIndex;
                            sendBufferIndex += _com.Read(n, sendBuffer, sendBufferIndex, crc - sendBufferIndex);
                            if (sendBufferIndex > lastBadNumber) onEventReceive();
                            if (sendBufferIndex >= crc) { // un paquet a été trouvé
                                // The count is clamped to the exact packet length before
                                // validation.
                                sendBufferIndex = crc;
                                goto net_receive_file;
                            }
                            if (_abortFileSendingReceiving) {
                                goto net_receive_cancel;
                            }
                        } while (lastBadNumber != sendBufferIndex);
                        goto net_receive_nextpacket;
                    }
                    // Nothing arrived within the wait. A trace warning is logged when the gap
                    // exceeded the starting MaxTimeOut plus 1 s, and the packet is then requested
                    // again with NAK.
                    lastPacketCount = Environment.TickCount - lastPacket;
                    if(lastPacketCount > systemMaxTimeOut + 1000) {
                        Trace.TraceWarning("Waited time : " + lastPacketCount.ToString() + " ms and no response");
                    }
                    goto net_receive_nextpacket;

                    // ACK with 'C' both acknowledges the EOT and asks for the next header. fileNb
                    // moves on to the next list index, and the while loop then reads block 0
                    // without sending another request.
                    net_receive_if_restart:
                    t = Environment.TickCount;
                    tester = _maxErrors;
                    beforeWrite();
                    _com.Write(ACKC_SEQ, 0, ACKC_SEQ.Length);
                    sendBufferIndex = 0;
                    fileNb++;

                    OnFileReceived(container, (long) fileLength);
                } // loop top => if true another file or packet to receive

                // Reached after the empty closing block 0, or when a 'C' ends reception after at
                // least one file.
                net_receive_ok:
                response = codesRetour.Z_OK;
                goto net_receive_end;

                // Uses up one retry. Once tester is exhausted, the for loop ends and execution
                // falls into net_receive_cancel.
                net_receive_request:
                continue;
            }


            // After a 100 ms pause, five CAN bytes are written. The result is Z_CANCELDEVICE if
            // the peer sent CAN and Z_CANCEL for timeouts and aborts.
            net_receive_cancel:

            {
                beforeWrite();
                System.Threading.Thread.Sleep(100);
                _com.Write(CAN_SEQ, 0, CAN_SEQ.Length);
                response = codesRetour.Z_CANCEL;
                if (networkCancel) response = codesRetour.Z_CANCELDEVICE;
            }
            goto net_receive_end;

            // Nothing is sent on ESC. The result is Z_ESCDEVICE when the peer sent it, and Z_ESC
            // when a 'C' arrived before any file.
            net_receive_esc:
            {
                response = codesRetour.Z_ESC;
                if (networkCancel) response = codesRetour.Z_ESCDEVICE;
            }

            // Every outcome ends by writing a CR after a 100 ms pause. Exceptions from the hooks
            // are swallowed, so the result is always returned.
            net_receive_end:
            beforeWrite();
            System.Threading.Thread.Sleep(100);
            _com.WriteByte(0x0D);
            try{
                _abortFileSendingReceiving = false;
                switch(response)
                {
		            case codesRetour.Z_ERROR: OnFileSendReceiveError(); break;
		            case codesRetour.Z_OK: OnFileSendReceiveCompleted(); break;
		            case codesRetour.Z_CANCEL: OnFileSendReceiveCanceled(); break;
		            case codesRetour.Z_CANCELDEVICE: OnFileSendReceiveCanceled(); break;
		            case codesRetour.Z_ESC: OnFileSendReceiveCanceled(); break;
		            case codesRetour.Z_ESCDEVICE: OnFileSendReceiveCanceled(); break;
                };
            } catch { }
            
            return response;
        }

        private void OnFileReceived(FileContainer currentFile, long fileLength) {
            // Progress stays at 95 until the next file starts or the session completes.
            _currentFileProgress = 95;
        }

        private void OnFileReceivingPart(FileContainer currentFile, long p) {
            // Scales the file percentage into 0 to 95, like the send-side hook.
            _currentFileProgress = (int) (p * .95);
        }

        private void OnFileReceiving(FileContainer currentFile, long fileLength) {
            // The name shown comes from the container's Filename, not from the header.
            _currentFile = currentFile.Filename;
            _currentFileProgress = 0;
        }

        /// <summary>
        /// Méthode à surcharger si on veut implémenter un controle sur le fichier reçu
        /// c'est utile par exemple pour ne pas ré-écrire
        /// les fichiers déjà reçus et dont la taille n'aurait pas changée
        /// </summary>
        /// <param name="filename">le nom du fichier reçu, pour comparaison, peut être null</param>
        /// <param name="fileStreams">la liste des flux ou fichiers des réceptions</param>
        /// <param name="nb">l'index de la réception courante</param>
        /// <returns>le container du fichier</returns>
        protected virtual FileContainer getfileStream(List<FileContainer> fileStreams, string filename, int nb) {
            while(fileStreams.Count <= nb) fileStreams.Add(new FileContainer());

            // The list is first grown with empty containers so that index nb exists. A stream
            // already present at that index is reused as it is, so a caller can choose where each
            // received file goes.
            FileContainer currentFile = fileStreams[nb];
            if(fileStreams[nb].Stream == null) {
                try {
                    // A file is created or overwritten only when _filePath names an existing
                    // directory and a name was received. Path.GetFileName keeps only the last part
                    // of the received name.
                    if (_filePath != null && !string.IsNullOrEmpty(filename) && Directory.Exists(_filePath)) {
                        FileStream fs = File.Open(Path.Combine(_filePath, Path.GetFileName(filename)), FileMode.Create);
                        currentFile.Stream = fs;
                        return currentFile;
                    }
                }
                catch { }
                // When no file can be opened, because a condition failed or an exception occurred,
                // the data goes to a MemoryStream instead.
                currentFile.Stream = new MemoryStream();
            }
            return currentFile;
        }
    }

}
