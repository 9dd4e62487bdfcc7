/*
 * Drives a serial-line device from background threads in three ways: scanning ports for a device
 * that answers, writing BufferData to it in 12-byte blocks, and reading it back into BufferData.
 * Each public method starts a worker thread, and the workers share Parent.SerialPort, the Stato
 * field and the sbRisposta buffer. WriteComm clears sbRisposta, frames and sends a command; a
 * polling loop then waits until a reply or the Timer callback moves Stato out of WaitRxData.
 * RicercaDevice sets PortName, which the programming and reading methods then open. Progress and
 * text go to the form through Parent.Invoke, and each operation ends by raising OnProgramming with
 * a result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace Picolink_Programmer
{
    /// <summary>
    /// The three worker methods all read and write the same Stato, sbRisposta and Timer fields, and
    /// the same serial port on the form.
    /// </summary>
    class Programmer
    {
        /// <summary>
        /// Reply timeout: Change(3000, Infinite) arms it once for 3 s, and Change(Infinite, 1000)
        /// disables it, because an infinite due time keeps the callback from running.
        /// </summary>
        private Timer Timer;
        private Thread Tr;
        private MainForm Parent;
        /// <summary>
        /// Wait loops spin while this is WaitRxData; a matching reply sets StandBy, a bad reply or
        /// failed send sets Error, and the timer callback sets Timeout.
        /// </summary>
        private StatoConnessione Stato;
        /// <summary>
        /// Accumulates the text read from the port for the current command; WriteComm empties it
        /// before each send.
        /// </summary>
        private StringBuilder sbRisposta;
        /// <summary>
        /// Bytes 1 to 5 are sent during the search, the whole array is written by programming, and
        /// reading fills it in place, so it must be allocated first and its length sets how many
        /// bytes are read.
        /// </summary>
        public byte[] BufferData;
        /// <summary>
        /// Port names that the search tries in order; must be set before RicercaDevice is called.
        /// </summary>
        public string[] Ports;
        /// <summary>
        /// Raw second byte of the status reply; VersioneFirmware holds the same value formatted.
        /// </summary>
        public int Firmware;

        // eventi nativi
        public event ProgEventHandler OnProgramming;

        /// <summary>
        /// Polling state for the reply wait loops, written both by the worker threads and by the
        /// timer callback.
        /// </summary>
        public enum StatoConnessione
        {
            StandBy,
            Timeout,
            WaitRxData,
            Error,
            None
        };

        /// <summary>
        /// Set by a successful search to the port that answered; programming and reading open this
        /// port.
        /// </summary>
        public string PortName = "";
        public string VersioneHardware = "";
        public string VersioneFirmware = "";
        public string Device = "";

        public Programmer(MainForm mainForm)
        {
            Parent = mainForm;

            Timer = new Timer(new TimerCallback(Timer_OnTimer));
            // Created disabled: the infinite due time keeps the callback from firing until a wait
            // loop arms it.
            Timer.Change(Timeout.Infinite, 1000);

            PortName = "";
            Stato = StatoConnessione.StandBy;

            sbRisposta = new StringBuilder();
        }

        /// <summary>
        /// Runs on a thread-pool thread when 3 s pass without the timer being re-armed; it disables
        /// itself and sets Timeout, which ends whichever wait loop is spinning.
        /// </summary>
        private void Timer_OnTimer(object state)
        {

            Timer.Change(Timeout.Infinite, 1000);
            Stato = StatoConnessione.Timeout;
        }

        /// <summary>
        /// Starts the search on a background thread and returns at once; the outcome arrives
        /// through OnProgramming with TIPO_EVENTO.RicercaDevice.
        /// </summary>
        public void RicercaDevice()
        {
            Tr = new Thread(new ThreadStart(GestioneRicercaDevice));

            Tr.IsBackground = true;
            Tr.Start();
        }

        /// <summary>
        /// Tries each port until one passes a three-step exchange: a status query, a frame carrying
        /// BufferData bytes 1 to 5, then a last command, each of which must end in StandBy. The
        /// port is closed after every attempt, and the first port that passes is stored in
        /// PortName.
        /// </summary>
        private void GestioneRicercaDevice()
        {
            DelegateStringParameter delegStr = new DelegateStringParameter(Parent.SetText);
            DelegateStringParameter delegAddStr = new DelegateStringParameter(Parent.AddText);
            int i;
            byte[] ArrayStatus;

            Parent.Invoke(delegStr, "Ricerca dispositivi Picolink... ");
            Device = "";
            for (i = 0; i < Ports.Length; i++)
            {
                try
                {
                    Stato = StatoConnessione.WaitRxData;
                    Parent.SerialPort.PortName = Ports[i];
                    Parent.SerialPort.BaudRate = 115200;

                    // An exception from Open, for example on a busy port, jumps to the catch, and
                    // the search moves on to the next name.
                    Parent.SerialPort.Open();
                    // Waits 1 s after the port opens before the first command is sent.
                    Thread.Sleep(1000);

                    ArrayStatus = new byte[3];

                    Stato = StatoConnessione.WaitRxData;
                    // WriteComm fills the last byte with the checksum before sending; a null
                    // return means the write threw, so no wait is started.
                    if (WriteComm(new byte[] { 0x01, 0x02, 0x01, 0x05, 0x06, 0x01, 0x00 }) == null)
                        Stato = StatoConnessione.Error;

                    if (Stato == StatoConnessione.WaitRxData)
                    {
                        // Armed once for this reply and not re-armed on incoming data, so the
                        // whole status line must arrive within 3 s.
                        Timer.Change(3000, Timeout.Infinite);

                        while (Stato == StatoConnessione.WaitRxData)
                        {
                            Thread.Sleep(1);
                            if (Parent.SerialPort.BytesToRead > 0)
                            {
                                sbRisposta.Append(Parent.SerialPort.ReadExisting());

                                if (sbRisposta.ToString().IndexOf("\r\n") >= 0)
                                {
                                    // Accepted only when the accumulated text is exactly 8
                                    // characters, six hex digits for three bytes plus CR LF; any
                                    // other length once CR LF is present is an error.
                                    if (sbRisposta.Length == 8)
                                    {
                                        ConvertToByte(sbRisposta.ToString(), ArrayStatus, 0, 3);

                                        // The device is recognised only if the first decoded byte
                                        // equals 5.
                                        if (ArrayStatus[0] == 5)
                                        {
                                            Device = "Picolink";
                                            Firmware = ArrayStatus[1];

                                            // Each version byte is shown as tens and units: a byte
                                            // of 23 becomes "2.3", and 5 becomes "0.5".
                                            VersioneFirmware = string.Format("{0:d}.{1:d}", ArrayStatus[1] / 10, ArrayStatus[1] % 10);
                                            VersioneHardware = string.Format("{0:d}.{1:d}", ArrayStatus[2] / 10, ArrayStatus[2] % 10);
                                            Stato = StatoConnessione.StandBy;
                                        }
                                        else
                                            Stato = StatoConnessione.Error;
                                    }
                                    else
                                        Stato = StatoConnessione.Error;
                                }
                            }
                        }

                        Timer.Change(Timeout.Infinite, 1000);

                        if (Stato == StatoConnessione.StandBy)
                        {
                            Thread.Sleep(500);
                            // 11-byte frame: five fixed header bytes, five bytes copied from
                            // BufferData starting at index 1, and a trailing byte that WriteComm
                            // overwrites with the checksum.
                            ArrayStatus = new byte[4 + 6 + 1];

                            ArrayStatus[0] = 0x05;
                            ArrayStatus[1] = 0x00;
                            ArrayStatus[2] = 0x00;
                            ArrayStatus[3] = 0x01;
                            ArrayStatus[4] = 0x01;

                            // BufferData must hold at least 6 bytes; a shorter array throws, and
                            // the catch treats this port as failed.
                            Array.Copy(BufferData, 1, ArrayStatus, 5, 0x05);

                            ArrayStatus[ArrayStatus.GetUpperBound(0)] = 0x00;

                            Stato = StatoConnessione.WaitRxData;
                            if (WriteComm(ArrayStatus) == null)
                                Stato = StatoConnessione.Error;

                            Timer.Change(3000, Timeout.Infinite);

                            while (Stato == StatoConnessione.WaitRxData)
                            {
                                Thread.Sleep(1);

                                if (Parent.SerialPort.BytesToRead > 0)
                                {
                                    // Here the 3 s timeout restarts on every chunk received, so it
                                    // limits silence between chunks rather than the total reply
                                    // time.
                                    Timer.Change(3000, Timeout.Infinite);

                                    sbRisposta.Append(Parent.SerialPort.ReadExisting());
                                    // Success needs the accumulated text to equal exactly ".\r\n"
                                    // right after a read; any other text present at that point
                                    // sets Error.
                                    if (sbRisposta.ToString().Equals(".\r\n"))
                                        Stato = StatoConnessione.StandBy;
                                    else
                                        Stato = StatoConnessione.Error;
                                }
                            }
                            Timer.Change(Timeout.Infinite, 1000);

                            if (Stato == StatoConnessione.StandBy)
                            {
                                Thread.Sleep(500);

                                Stato = StatoConnessione.WaitRxData;
                                // Third and last command of the handshake, sent only after the
                                // BufferData frame was acknowledged, and acknowledged in the same
                                // way.
                                if (WriteComm(new byte[] { 0x01, 0x02, 0x01, 0x05, 0x06, 0x03, 0x00 }) == null)
                                    Stato = StatoConnessione.Error;

                                Timer.Change(3000, Timeout.Infinite);

                                while (Stato == StatoConnessione.WaitRxData)
                                {
                                    Thread.Sleep(1);

                                    if (Parent.SerialPort.BytesToRead > 0)
                                    {
                                        Timer.Change(3000, Timeout.Infinite);

                                        sbRisposta.Append(Parent.SerialPort.ReadExisting());

                                        if (sbRisposta.ToString().Equals(".\r\n"))
                                            Stato = StatoConnessione.StandBy;
                                        else
                                            Stato = StatoConnessione.Error;
                                    }
                                }
                                Timer.Change(Timeout.Infinite, 1000);
                            }
                        }
                    }

                    // The port is closed whether the handshake passed or failed, and a 1 s pause
                    // follows before the next port or the end of the search.
                    Parent.SerialPort.Close();

                    Thread.Sleep(1000);
                
                    // Only a full pass through all three steps leaves StandBy here; a timeout or
                    // error at any step moves on to the next port name.
                    if (Stato == StatoConnessione.StandBy)
                    {
                        PortName = Ports[i];
                        break;
                    }
                }
                catch (Exception)
                {
                    // An exception anywhere in the attempt, including a hex parse error, closes
                    // the port if it is open and continues with the next name.
                    if (Parent.SerialPort.IsOpen)
                        Parent.SerialPort.Close();
                    Thread.Sleep(1000);                    
                }
            }
            // Both outcomes show the same closing text on the form; only the event result differs.
            if (Stato == StatoConnessione.StandBy)
            {
                Parent.Invoke(delegAddStr, "terminato!");

                // The event is raised on this worker thread, so handlers that touch controls must
                // marshal to the UI thread themselves.
                if (OnProgramming != null)
                    OnProgramming(this, new ProgEventArgs(TIPO_EVENTO.RicercaDevice, TIPO_RETVAL.Ok));
            }
            else
            {
                Parent.Invoke(delegAddStr, "terminato!");

                if (OnProgramming != null)
                    OnProgramming(this, new ProgEventArgs(TIPO_EVENTO.RicercaDevice, TIPO_RETVAL.Errore));
            }
        }

        /// <summary>
        /// Starts writing BufferData to the device at PortName on a background thread; the result
        /// arrives through OnProgramming.
        /// </summary>
        public void ProgrammazioneParametri()
        {
            Tr = new Thread(new ThreadStart(GestioneProgrammazioneParametri));

            Tr.IsBackground = true;
            Tr.Start();
        }

        /// <summary>
        /// Starts reading from the device into BufferData on a background thread; the current
        /// length of BufferData decides how much is read.
        /// </summary>
        public void LetturaParametri()
        {
            Tr = new Thread(new ThreadStart(GestioneLetturaParametri));

            Tr.IsBackground = true;
            Tr.Start();
        }
        
        /// <summary>
        /// Opens PortName and sends BufferData in blocks of up to 12 bytes, each of which must be
        /// acknowledged with ".\r\n", then sends a closing command. Progress is pushed to the form
        /// after every acknowledged block.
        /// </summary>
        private void GestioneProgrammazioneParametri()
        {
            DelegateStringParameter delegStr = new DelegateStringParameter(Parent.SetText);
            DelegateStringParameter delegAddStr = new DelegateStringParameter(Parent.AddText);
            DelegateBoolParameter delegVis = new DelegateBoolParameter(Parent.SetVisible);
            DelegateIntParameter delegInt = new DelegateIntParameter(Parent.SetValue);
            DelegateIntParameter delegIntMax = new DelegateIntParameter(Parent.SetMaxValue);
            DelegateIntParameter delegIncBlock = new DelegateIntParameter(Parent.AddValue);
            int Lunghezza, Lungh, Posizione;
            byte[] Buffer;
            
            try
            {
                Parent.SerialPort.PortName = PortName;

                // The port is closed first so that the new name and baud rate apply when it is
                // reopened.
                if (Parent.SerialPort.IsOpen)
                    Parent.SerialPort.Close();

                Parent.SerialPort.BaudRate = 115200;
                if (!Parent.SerialPort.IsOpen)
                {
                    Parent.Invoke(delegStr, "Connessione al dispositivo... ");
                    Parent.SerialPort.Open();
                    Parent.Invoke(delegAddStr, "fatto!");
                }                
            }
            catch (Exception)
            {
                // If opening fails, ErrorePorta is raised here and the port stays closed, so the
                // block below is skipped and no second event follows.
                Parent.Invoke(delegAddStr, "errore!");
                if (OnProgramming != null)
                    OnProgramming(this, new ProgEventArgs(TIPO_EVENTO.ProgrammazioneParametri, TIPO_RETVAL.ErrorePorta));
            }

            if (Parent.SerialPort.IsOpen)
            {
                // Drops bytes left in the receive buffer so they are not taken as the reply to the
                // first block.
                Parent.SerialPort.DiscardInBuffer();

                try
                {
                    Parent.Invoke(delegVis, true);
                    // The progress bar counts bytes: its maximum is the buffer length, and each
                    // acknowledged block adds its own length.
                    Parent.Invoke(delegIntMax, BufferData.Length);
                    Parent.Invoke(delegInt, 0);

                    Lunghezza = 0x0C;

                    Posizione = 0;

                    Parent.Invoke(delegStr, "Programmazione dati... ");
                
                    Thread.Sleep(1000);

                    while (Posizione < BufferData.Length)
                    {
                        Thread.Sleep(200);

                        // Blocks are 12 bytes except the last: a 30-byte buffer goes out as 12, 12
                        // and 6 bytes at positions 0, 12 and 24.
                        if ((BufferData.Length - Posizione) >= Lunghezza)
                            Lungh = Lunghezza;
                        else
                            Lungh = (BufferData.Length - Posizione);

                        // Block frame of Lungh + 6 bytes: byte count, a zero byte, position high
                        // and low bytes, the value 1, the data, and a checksum slot that WriteComm
                        // fills.
                        Buffer = new byte[Lungh + 6];

                        Buffer[0] = (byte)Lungh;
                        Buffer[1] = 0;
                        // The position is split into two bytes, so 300 is sent as 0x01, 0x2C; for
                        // positions of 65536 or more, the cast truncates the high byte.
                        Buffer[2] = (byte)(Posizione / 256);
                        Buffer[3] = (byte)(Posizione % 256);
                        Buffer[4] = 1;

                        Array.Copy(BufferData, Posizione, Buffer, 5, Lungh);
                        Buffer[Buffer.GetUpperBound(0)] = 0;

                        Stato = StatoConnessione.WaitRxData;
                        if (WriteComm(Buffer) == null)
                            Stato = StatoConnessione.Error;

                        // Each block gets its own 3 s window, which restarts on every chunk
                        // received.
                        Timer.Change(3000, Timeout.Infinite);
                        while (Stato == StatoConnessione.WaitRxData)
                        {
                            Thread.Sleep(1);
                            if (Parent.SerialPort.BytesToRead > 0)
                            {
                                Timer.Change(3000, Timeout.Infinite);

                                sbRisposta.Append(Parent.SerialPort.ReadExisting());
                                if (sbRisposta.ToString().Equals(".\r\n"))
                                    Stato = StatoConnessione.StandBy;
                                else
                                    Stato = StatoConnessione.Error;
                            }
                        }
                        // The first block that is not acknowledged ends the loop and leaves Stato
                        // as Error or Timeout.
                        if (Stato != StatoConnessione.StandBy)
                            break;
                        
                        Parent.Invoke(delegIncBlock, Lungh);

                        Posizione = Posizione + Lungh;
                    }
                    Thread.Sleep(200);

                    // The closing command is sent even after a failed block. Only a successful run
                    // puts Stato back to WaitRxData, so after a failure its reply is not awaited
                    // and the result stays an error.
                    if (Stato == StatoConnessione.StandBy)
                        Stato = StatoConnessione.WaitRxData;
                    if (WriteComm(new byte[] { 0x01, 0x02, 0x01, 0x05, 0x06, 0x05, 0x00 }) == null)
                        Stato = StatoConnessione.Error;

                    Timer.Change(3000, Timeout.Infinite);
                    while (Stato == StatoConnessione.WaitRxData)
                    {
                        Thread.Sleep(1);
                        if (Parent.SerialPort.BytesToRead > 0)
                        {
                            Timer.Change(3000, Timeout.Infinite);

                            sbRisposta.Append(Parent.SerialPort.ReadExisting());

                            if (sbRisposta.ToString().Equals(".\r\n"))
                                Stato = StatoConnessione.StandBy;
                            else
                                Stato = StatoConnessione.Error;
                        }
                    }
                    Timer.Change(Timeout.Infinite, 1000);

                    // Closed here on success; the catch closes it after an exception.
                    Parent.SerialPort.Close();

                }
                catch (Exception)
                {
                    if (Parent.SerialPort.IsOpen)
                        Parent.SerialPort.Close();
                    Stato = StatoConnessione.Error;
                }
                // StandBy here means every block and the closing command were acknowledged.
                if (Stato == StatoConnessione.StandBy)
                {
                    Parent.Invoke(delegAddStr, "terminato!");
                    if (OnProgramming != null)
                        OnProgramming(this, new ProgEventArgs(TIPO_EVENTO.ProgrammazioneParametri, TIPO_RETVAL.Ok));
                }
                else
                {
                    Parent.Invoke(delegAddStr, "errore!");
                    if (OnProgramming != null)
                        OnProgramming(this, new ProgEventArgs(TIPO_EVENTO.ProgrammazioneParametri, TIPO_RETVAL.Errore));
                }
            }
        }

        /// <summary>
        /// Opens PortName and requests BufferData.Length bytes in ranges of up to 12, decoding each
        /// hex reply into BufferData at the requested position.
        /// </summary>
        private void GestioneLetturaParametri()
        {
            DelegateStringParameter delegStr = new DelegateStringParameter(Parent.SetText);
            DelegateStringParameter delegAddStr = new DelegateStringParameter(Parent.AddText);
            DelegateBoolParameter delegVis = new DelegateBoolParameter(Parent.SetVisible);
            DelegateIntParameter delegInt = new DelegateIntParameter(Parent.SetValue);
            DelegateIntParameter delegIntMax = new DelegateIntParameter(Parent.SetMaxValue);
            DelegateIntParameter delegIncBlock = new DelegateIntParameter(Parent.AddValue);

            int Lunghezza, Lungh, Posizione;
            byte[] TxData;

            try
            {
                Parent.SerialPort.PortName = PortName;

                if (Parent.SerialPort.IsOpen)
                    Parent.SerialPort.Close();

                Parent.SerialPort.BaudRate = 115200;
                if (!Parent.SerialPort.IsOpen)
                {
                    Parent.Invoke(delegStr, "Connessione al dispositivo... ");
                    Parent.SerialPort.Open();
                    Parent.Invoke(delegAddStr, "fatto!");
                }
            }
            catch (Exception)
            {
                Parent.Invoke(delegAddStr, "errore!");

                if (OnProgramming != null)
                    OnProgramming(this, new ProgEventArgs(TIPO_EVENTO.LetturaParametri, TIPO_RETVAL.ErrorePorta));
            }

            if (Parent.SerialPort.IsOpen)
            {
                // Drops stale received bytes so they are not taken as the first block's reply.
                Parent.SerialPort.DiscardInBuffer();

                try
                {
                    Parent.Invoke(delegVis, true);
                    Parent.Invoke(delegIntMax, BufferData.Length);
                    Parent.Invoke(delegInt, 0);

                    Lunghezza = 0x0C;

                    Posizione = 0;

                    Parent.Invoke(delegStr, "Lettura dati dal dispositivo... ");

                    Thread.Sleep(1000);

                    while (Posizione < BufferData.Length)
                    {
                        Thread.Sleep(200);

                        if ((BufferData.Length - Posizione) >= Lunghezza)
                            Lungh = Lunghezza;
                        else
                            Lungh = (BufferData.Length - Posizione);

                        // Request frame: 0x03, 0x00, start position high and low, 0x04, 0x00,
                        // inclusive end position high and low, and a checksum slot. For position
                        // 12 and 12 bytes, the end is 23, sent as 0x00, 0x17.
                        TxData = new byte[]
                    {
                        0x03,
                        0x00,
                        (byte)(Posizione / 256),
                        (byte)(Posizione % 256),
                        0x04,
                        0x00,
                        (byte)((Posizione + Lungh - 1) / 256),
                        (byte)((Posizione + Lungh - 1) % 256),
                        0x00
                    };

                        Stato = StatoConnessione.WaitRxData;
                        if (WriteComm(TxData) == null)
                            Stato = StatoConnessione.Error;

                        Timer.Change(3000, Timeout.Infinite);
                        while (Stato == StatoConnessione.WaitRxData)
                        {
                            Thread.Sleep(1);
                            if (Parent.SerialPort.BytesToRead > 0)
                            {
                                Timer.Change(3000, Timeout.Infinite);

                                sbRisposta.Append(Parent.SerialPort.ReadExisting());
                                if (sbRisposta.ToString().IndexOf("\r\n") >= 0)
                                {
                                    // Once CR LF has arrived, at least two hex characters per
                                    // requested byte must come before it; otherwise the block
                                    // fails.
                                    if (sbRisposta.ToString().IndexOf("\r\n") >= (Lungh * 2))
                                    {
                                        // Decodes the first Lungh hex pairs of the reply directly
                                        // into BufferData at Posizione; a non-hex character
                                        // throws, and the catch reports an error.
                                        ConvertToByte(sbRisposta.ToString(), BufferData, Posizione, Lungh);
                                        Stato = StatoConnessione.StandBy;
                                    }
                                    else
                                        Stato = StatoConnessione.Error;
                                }
                            }
                        }
                        // A failed block stops the read; bytes already decoded remain in
                        // BufferData.
                        if (Stato != StatoConnessione.StandBy)
                            break;

                        Parent.Invoke(delegIncBlock, Lungh);

                        Posizione = Posizione + Lungh;
                    }

                    // Stops the timeout, which stays armed between blocks until this point.
                    Timer.Change(Timeout.Infinite, 1000);

                    Parent.SerialPort.Close();
                }
                catch (Exception)
                {
                    if (Parent.SerialPort.IsOpen)
                        Parent.SerialPort.Close();
                    Stato = StatoConnessione.Error;
                }
                if (Stato == StatoConnessione.StandBy)
                {
                    Parent.Invoke(delegAddStr, "terminato!");
                    if (OnProgramming != null)
                        OnProgramming(this, new ProgEventArgs(TIPO_EVENTO.LetturaParametri, TIPO_RETVAL.Ok));
                }
                else
                {
                    Parent.Invoke(delegAddStr, "errore!");

                    if (OnProgramming != null)
                        OnProgramming(this, new ProgEventArgs(TIPO_EVENTO.LetturaParametri, TIPO_RETVAL.Errore));
                }
            }
        }

        /// <summary>
        /// Clears sbRisposta, sets the last byte of the buffer to a checksum, and writes ':'
        /// followed by every byte as two uppercase hex digits. Returns the text sent, or null if
        /// anything throws, including a write that exceeds the 2 s timeout.
        /// </summary>
        private string WriteComm(byte[] buffer)
        {
            // Cleared before sending so the wait loop sees only the reply to this command.
            if (sbRisposta.Length > 0)
                sbRisposta.Remove(0, sbRisposta.Length);
            try
            {
                StringBuilder sbTx = new StringBuilder(":");

                int sum = 0;
                for (int i = 0; i < (buffer.Length - 1); i++)
                {
                    sum = sum + buffer[i];
                    sum = sum % 0x100;
                }
                // The checksum makes all bytes sum to zero modulo 256. For 01 02 01 05 06 01 the
                // sum is 16, so the last byte becomes 0xF0 and ":010201050601F0" is sent. A sum of
                // 0 gives 0x100, which the cast turns into 0. The caller's array is modified in
                // place.
                buffer[buffer.Length - 1] = (byte)((0x100 - sum));
                for (int i = 0; i < (buffer.Length); i++)
                {
                    sbTx.Append(string.Format("{0:X2}", buffer[i]));
                }

                Parent.SerialPort.WriteTimeout = 2000;
                Parent.SerialPort.Write(sbTx.ToString());

                return sbTx.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses len hex digit pairs from the start of text into buffer, starting at pos:
        /// characters 0 and 1 become buffer[pos], characters 2 and 3 become buffer[pos+1], and so
        /// on.
        /// </summary>
        private void ConvertToByte(string text, byte[] buffer, int pos, int len)
        {
            // Text too short for len pairs leaves buffer unchanged without any signal; both
            // callers check the reply length before calling.
            if (text.Length < (2 * len))
                return;
            for (int i = 0; i < len; i++)
            {
                // Byte.Parse throws on a pair that is not hex, and the exception propagates to the
                // caller's catch.
                buffer[pos + i] = Byte.Parse(text.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
            }
        }
    }
}
