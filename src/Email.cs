/*
 * Declares the contracts used by email sharing: converting a media item into a converted file,
 * either directly with progress, cancel and option-query events or as a DoWork handler for a
 * background worker; sending mail through a messenger exposing CreateInstance, Initialize and
 * SendMail; and generic source-to-target file converters that take keyed options. Each contract
 * that can fail exposes LastErrorMessage.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Cyrofen.GoldenGate.ImageExpressFix;
using Cyrofen.GoldenGate.PluginCommon;


namespace Cyrofen.GoldenGate.Share.Email
{
    public interface IAsyncConvertAction 
    {
        void AsyncPerformConverting(Object sender, DoWorkEventArgs e);
    }
    
    /// <summary>
    /// Unlike a plain EventHandler, these delegates return a bool, so whoever raises the event gets
    /// an answer back from the subscriber.
    /// </summary>
    public delegate bool CancelRaisedEventHanlder(object sender, EventArgs e);
    public delegate bool GetConvertOptionsEventHandler(object sender, GetConvertOptionsEventArgs e);
    
    public interface IConvertAction
    {
        void PerformConverting(IMediaItem source, out IConvertedItem target);        
        event ProgressChangedEventHandler ReportProgress;
        event CancelRaisedEventHanlder CancelRaised;
        event GetConvertOptionsEventHandler GetConvertOption;
        string LastErrorMessage { get; }
    }

    public interface IMessenger
    {
        bool CreateInstance();
        bool Initialize();
        bool SendMail(object information);
        string LastErrorMessage { get; }
    }

    public interface IConvertedItem
    {
        string LocalPath { get; set; }
        string FileName { get; }

    }

    internal interface IFileConverter<T1, T2>
    {
        T1 Source { get; set; }
        T2 Target { get; set; }
        bool SetConvertingInformation(string infoKey, object information);
        IProgressBar ProgressBar { get; set; }
        int Convert();
        void AsyncConvert(object sender, DoWorkEventArgs e);
        string LastErrorMessage { get; }
    }
}
