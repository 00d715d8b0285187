/*
 * Sends the data model's files through Extended MAPI calls exported by PSPEmail.dll.
 * CreateInstance obtains a native handle and opens a new message. Initialize attaches each
 * AttachmentList file as a plain attachment and each EmbedList file with the embed flag set.
 * SendMail then sends on a BackgroundWorker. The calls must run in that order because each passes
 * the extendedMAPI handle that CreateInstance stores. Native calls report failure by returning 0,
 * and each failure becomes an exception whose message lands in lastErrorMessage.
 */
using System;
using System.Text;
using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class ExtendedMAPIMessenger:IMessenger
    {
        [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr ExtendedMAPIInitialize();
        [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern Int32 ExtendedMAPITerminate(IntPtr pMAPI);
        [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern Int32 ExtendedMAPICreateNewMessage(IntPtr pMAPI);
        [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern Int32 ExtendedMAPIAttach(IntPtr pMAPI, String filename, String attachedtext, int embed);
        [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern Int32 ExtendedMAPISend(IntPtr pMAPI, IntPtr hWnd);

        //To determine whether the extended MAPI.
        [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern Int32 IsExtendedMAPISupported();

        [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern Int32 ExtendedMAPIGetLastError(IntPtr pMAPI);

        /// <summary>
        /// Holds "No error" while nothing has failed; each step overwrites it with its latest
        /// failure message.
        /// </summary>
        private String lastErrorMessage = "No error";
        public String LastErrorMessage
        {
            get
            {
                // Reading consumes the message: the getter returns the stored text and resets it
                // to "No error", so a second read right after a failure already reports no error.
                String returnValue = lastErrorMessage;
                lastErrorMessage = "No error";
                return returnValue;
            }
        }

        public static Boolean IsExtendedMAPIProvided
        {
            get
            {
                // Any nonzero result from the native check counts as support.
                if (IsExtendedMAPISupported() != 0)
                {
                    return true;
                    
                }
                return false;
            }
        }
        private IntPtr extendedMAPI = IntPtr.Zero;
        private Model dataModel;
        private System.ComponentModel.BackgroundWorker bw;

        public ExtendedMAPIMessenger(Model data)
        {
            this.dataModel = data;
        }

        public Boolean CreateInstance()
        {
            String errorMessage;
            Int32 error;
            try
            {
                // The returned handle is kept in the field and is what Initialize and the worker
                // pass to every later native call.
                this.extendedMAPI = ExtendedMAPIInitialize();
                if(ExtendedMAPICreateNewMessage(extendedMAPI) == 0)
                {
                    errorMessage = ResourceLoader.LoadString("ExtendedMAPICreateFailure");
                    error = ExtendedMAPIGetLastError(extendedMAPI);
                    // Code 9 is kept out of the trace while every other code is written to the
                    // trace log; both cases still fail below.
                    switch (error)
                    {
                        case 9://method is not supported
                            break;
                        default:
                             TraceEx.WriteLine("Extended MAPI can't be initialized. Error code is " + error);
                            break;
                    }
                    // The handle is released before throwing, so a failed CreateInstance leaves no
                    // open native message.
                    ExtendedMAPITerminate(extendedMAPI);
                    throw new Exception(errorMessage);
                }
                return true;
            }
            catch(Exception e)
            {
                lastErrorMessage = e.Message;
                return false;
            }
        }

        public Boolean Initialize()
        {
            try
            {
                foreach (MailItem data in this.dataModel.AttachmentList)
                {
                    System.Text.StringBuilder sbText = null;
                    // The native attach receives the short form of the local path produced by
                    // ToShortPathName rather than the path itself; the last argument 0 marks a
                    // regular attachment.
                    EngineModel.GetInstance().ToShortPathName(data.LocalPath,out sbText); 
                    
                    if (ExtendedMAPIAttach(extendedMAPI, sbText.ToString(), null, 0) == 0)
                    {
                        // The first file that fails stops the loop, and files attached before it
                        // stay on the native message; the message is formatted with the item and
                        // the native error code.
                        throw new Exception(String.Format(ResourceLoader.LoadString("ExtendedMAPIAttachFailure"), data, ExtendedMAPIGetLastError(extendedMAPI)));
                    }
                }
                foreach (MailItem data in this.dataModel.EmbedList)
                {
                    System.Text.StringBuilder sbText = null;
                    EngineModel.GetInstance().ToShortPathName(data.LocalPath, out sbText);
                    // Same as the attachment loop, but the flag 1 asks the native side to embed
                    // the file.
                    if (ExtendedMAPIAttach(extendedMAPI, sbText.ToString(), null, 1) == 0)
                    {
                        throw new Exception(String.Format(ResourceLoader.LoadString("ExtendedMAPIEmbedFailure"), data, ExtendedMAPIGetLastError(extendedMAPI)));
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
                return false;
            }
        }

        public Boolean SendMail(Object information)
        {
            System.Windows.Window main = System.Windows.Application.Current.MainWindow;

            // SendMail returns true as soon as the worker starts; a send failure only shows up
            // later through LastErrorMessage.
            this.bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync(main);
            return true;
        }
        void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // The worker passes a zero window handle to the native send; the main window given
                // to RunWorkerAsync is not read here.
                if (ExtendedMAPISend(extendedMAPI, System.IntPtr.Zero) ==  0)
                {
                    throw new Exception(String.Format(ResourceLoader.LoadString("ExtendedMAPISendFailure"), ExtendedMAPIGetLastError(extendedMAPI)));
                }
            }
            catch (Exception eException)
            {
                this.lastErrorMessage = eException.Message;
            }
        }

        void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Runs after the worker finishes whether or not the send failed, releasing the native
            // handle and dropping the model, so this instance handles a single message.
            ExtendedMAPITerminate(extendedMAPI);
            this.dataModel = null;
        }
    }
}
