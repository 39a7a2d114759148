/*
 * Buffers incoming audio bytes in a fixed ring buffer and forwards them, in fixed-size chunks on a
 * dedicated thread, to a native function pointer supplied at start. A producer calls InsertAudio
 * to append bytes and advance the write offset. The capture loop compares the write and read
 * offsets, sends a chunk through SendAudioToComputer when enough bytes are waiting, and otherwise
 * sleeps. Stop, or a long run of empty polls, clears the running flag under a mutex. The stopped
 * callback then reports the reason, with an empty string for a normal stop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace EvbeRia
{
    public class AudioCaptureThread
    {
        private bool m_ignoreAudioThreadException = false;
        private IntPtr m_stethoscopeReadDataCallback = IntPtr.Zero;
        private IntPtr m_stethoscopeReadDataStoppedCallback = IntPtr.Zero;
        /// <summary>
        /// Ring buffer of 4000 bytes; both offsets below wrap modulo this length.
        /// </summary>
        private byte[] m_audioBytes = new byte[4000];
        /// <summary>
        /// A single chunk array reused for every send, so the callback receives the same array each
        /// time.
        /// </summary>
        private byte[] m_sendBytes = new byte[Constants.BytesPerSend];
        private int m_writeOffset = 0, m_readOffset = 0;
        private Thread m_audioCaptureThread;
        private bool m_isThreadRunning = false;
        /// <summary>
        /// Guards m_isThreadRunning between Stop and the capture thread's startup and timeout
        /// paths.
        /// </summary>
        private Mutex m_threadRunningMutex = new Mutex();

        public AudioCaptureThread()
        {
            m_audioCaptureThread = new Thread(CaptureAudio);
            m_audioCaptureThread.Name = "StreamThread";
        }

        /// <summary>
        /// Gives the capture thread up to JoinThreadTimeout to finish, interrupts it if it has not,
        /// then releases the mutex.
        /// </summary>
        ~AudioCaptureThread()
        {
            if (m_audioCaptureThread != null)
            {
                if (!m_audioCaptureThread.Join(Constants.JoinThreadTimeout))
                {
                    m_audioCaptureThread.Interrupt();
                }

                m_audioCaptureThread = null;
            }

            if (m_threadRunningMutex != null)
            {
                m_threadRunningMutex.Dispose();
                m_threadRunningMutex = null;
            }

            m_sendBytes = null;
            m_audioBytes = null;
        }

        /// <summary>
        /// Callback pointers are stored before the thread starts so the loop and error reporting
        /// can see them. A start failure is reported through the stopped callback rather than
        /// thrown; for example, .NET rejects a second Start on the same Thread object with
        /// ThreadStateException.
        /// </summary>
        public void Start(IntPtr stethoscopeReadDataCallback, IntPtr stethoscopeReadDataStoppedCallback)
        {
            m_ignoreAudioThreadException = false;
            m_stethoscopeReadDataCallback = stethoscopeReadDataCallback;
            m_stethoscopeReadDataStoppedCallback = stethoscopeReadDataStoppedCallback;

            try
            {
                m_audioCaptureThread.Start();
            }
            catch (Exception ex)
            {
                ReadDataStopped($"Exception when starting audio capture: {ex}");
            }
        }

        public void Stop(bool notify)
        {
            // Defaults to true so a mutex timeout still leads to a join and interrupt.
            bool isRunning = true;

            // If the mutex is not obtained within LockDataTimeout, the flag keeps its value, so
            // the loop can only end through the Interrupt below.
            if (m_threadRunningMutex.WaitOne(Constants.LockDataTimeout))
            {
                // A started thread that has not yet set its running flag is joined and
                // interrupted too, so it cannot go on capturing after this stop.
                isRunning = m_isThreadRunning || m_audioCaptureThread.IsAlive;
                m_isThreadRunning = false;
                m_threadRunningMutex.ReleaseMutex();
            }

            if (isRunning)
            {
                try
                {
                    // Set before the join so an exception raised in the capture thread by Interrupt
                    // is not reported as a read error.
                    m_ignoreAudioThreadException = true;

                    // Waits up to one second for the loop to notice the cleared flag, then
                    // interrupts the thread's sleep or wait, which ends the loop, and waits for it.
                    if (!m_audioCaptureThread.Join(Constants.JoinThreadTimeout))
                    {
                        m_audioCaptureThread.Interrupt();
                        m_audioCaptureThread.Join(Constants.JoinThreadTimeout);
                    }

                    // With notify false the stop is silent; otherwise an empty message signals a
                    // normal stop.
                    if (notify)
                    {
                        ReadDataStopped("");
                    }
                }
                catch (Exception ex)
                {
                    if (notify)
                    {
                        ReadDataStopped($"Exception when stopping audio capture: {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Copies in one block when the data ends before the buffer end, and otherwise splits it
        /// across the wrap. Example: with write offset 3900 and 300 bytes, 100 go to 3900..3999 and
        /// 200 go to 0..199, and the offset becomes 4200 % 4000 = 200. Data exactly filling the
        /// space left takes the split path, with nothing copied at the start.
        /// </summary>
        public void InsertAudio(IList<byte> audioData)
        {
            if (m_writeOffset + audioData.Count < m_audioBytes.Length)
            {
                audioData.CopyTo(m_audioBytes, m_writeOffset);
            }
            else
            {
                int remaining = m_audioBytes.Length - m_writeOffset;

                // Copy to the end of the buffer
                for (int i = 0; i < remaining; i++)
                {
                    m_audioBytes[m_writeOffset + i] = audioData[i];
                }

                // Copy remaining bytes from buffer start
                for (int i = 0; i < (audioData.Count - remaining); i++)
                {
                    m_audioBytes[i] = audioData[i + remaining];
                }
            }

            m_writeOffset = (m_writeOffset + audioData.Count) % m_audioBytes.Length;
        }

        /// <summary>
        /// Does nothing while no data callback is set, leaving the read offset unchanged. Otherwise
        /// it copies one chunk from the read offset, splitting at the buffer end as InsertAudio
        /// does, advances the read offset modulo 4000, and hands the chunk and its length to the
        /// native callback.
        /// </summary>
        private void SendAudioToComputer()
        {
            if (m_stethoscopeReadDataCallback != IntPtr.Zero)
            {
                if (m_readOffset + m_sendBytes.Length < m_audioBytes.Length)
                {
                    Array.Copy(m_audioBytes, m_readOffset, m_sendBytes, 0, m_sendBytes.Length);
                }
                else
                {
                    int remaining = m_audioBytes.Length - m_readOffset;

                    // Copy to the end of the buffer
                    Array.Copy(m_audioBytes, m_readOffset, m_sendBytes, 0, remaining);

                    // Copy remaining bytes from buffer start
                    Array.Copy(m_audioBytes, 0, m_sendBytes, remaining, m_sendBytes.Length - remaining);
                }

                m_readOffset = (m_readOffset + m_sendBytes.Length) % m_audioBytes.Length;

                Marshal.GetDelegateForFunctionPointer<BytesCallbackDelegate>(m_stethoscopeReadDataCallback).Invoke(m_sendBytes, m_sendBytes.Length);
            }
        }

        private void CaptureAudio()
        {
            try
            {
                // If the mutex times out, the flag stays false, so the loop is skipped and the
                // thread ends without any report.
                if (m_threadRunningMutex.WaitOne(Constants.LockDataTimeout))
                {
                    m_isThreadRunning = true;
                    m_threadRunningMutex.ReleaseMutex();
                }

                int count = 0;
                while (m_isThreadRunning)
                {
                    // Bytes waiting are (write + 4000 - read) % 4000; for example, write 200 and
                    // read 3900 give 300. Equal offsets count as zero bytes waiting.
                    if (((m_writeOffset + m_audioBytes.Length) - m_readOffset) % m_audioBytes.Length < m_sendBytes.Length)
                    {
                        // Wait for the next data to arrive
                        if (count++ > Constants.ReadDataMaxConsecutiveFailures)
                        {
                            // count is compared before it is incremented, so the timeout is
                            // reported on the check after ReadDataMaxConsecutiveFailures + 1
                            // consecutive sleeps. Sending any chunk resets the count.
                            ReadDataStopped(Constants.TimeOutString);

                            // The loop ends here whether or not the mutex is obtained.
                            if (!m_threadRunningMutex.WaitOne(Constants.LockDataTimeout))
                            {
                                break;
                            }
                            m_isThreadRunning = false;
                            m_threadRunningMutex.ReleaseMutex();
                            break;
                        }

                        Thread.Sleep(Constants.ReadSleepDuration);
                    }
                    else
                    {
                        count = 0;
                        SendAudioToComputer();
                    }
                }
            }
            catch (Exception ex)
            {
                // Stop sets this flag before calling Interrupt, so the exception from an
                // interrupted sleep is not reported as a read error.
                if (!m_ignoreAudioThreadException)
                {
                    ReadDataStopped($"Exception while reading audio data: {ex}");
                }
            }
        }

        /// <summary>
        /// Passes the message and its length to the native stopped callback, and sends nothing if
        /// no callback was given.
        /// </summary>
        private void ReadDataStopped(string message)
        {
            if (m_stethoscopeReadDataStoppedCallback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer<StringCallbackDelegate>(m_stethoscopeReadDataStoppedCallback).Invoke(message, message.Length);
            }
        }
    }
}
