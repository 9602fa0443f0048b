/*
 * Wraps one client conversation so a caller can send it an HTML message and then end it. Each send
 * goes through CLync.hrCall, which blocks until the client's callback has finished, and every
 * failure comes back as a uint code rather than an exception. CLync.StartIMConversation builds
 * instances through the internal constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace IMAlertsStudio
{
  /// <summary>
  /// One IM conversation started by CLync.StartIMConversation.
  /// </summary>
  public class CConversation
  {
    readonly Conversation _objConversation;

    static void vLog(CTrace.eType iType, string strFunction, string strDescription)
    {
      CTrace.vLogMaster(iType, "Conversation", strFunction, strDescription);
    }

    internal CConversation(Conversation objConversation)
    {
      _objConversation = objConversation;
    }

    /// <summary>
    /// Sends strHtml as HTML content. 0 when delivered, else the client's HRESULT (500 for any
    /// other exception), which CLync.strError describes.
    /// </summary>
    public uint hrSendMessage(string strHtml)
    {
      try
      {
        // Any exception from this lookup, the cast or the begin call falls to the catch blocks
        // below.
        InstantMessageModality objIm = (InstantMessageModality)_objConversation.Modalities[ModalityTypes.InstantMessage];
        Dictionary<InstantMessageContentType, string> dContents = new Dictionary<InstantMessageContentType, string>();
        dContents.Add(InstantMessageContentType.Html, strHtml);
        // hrCall returns an int HRESULT; the uint cast keeps its bits, so a failure such as
        // 0x8000FFFF matches the cases in CLync.strError.
        return (uint)CLync.hrCall("BeginSendMessage", (cb, o) => objIm.BeginSendMessage(dContents, cb, o), objIm.EndSendMessage);
      }
      catch (LyncClientException ex)
      {
        vLog(CTrace.eType.Failure, "hrSendMessage", ex.Message);
        // An unchecked cast maps the negative HResult to its unsigned value.
        return (uint)ex.HResult;
      }
      catch (Exception ex)
      {
        vLog(CTrace.eType.Exception, "hrSendMessage", "Exception. " + ex);
        return 500;
      }
    }

    public void End()
    {
      try
      {
        // Failures here are only logged, so the caller gets no error from ending.
        _objConversation.End();
      }
      catch (Exception ex)
      {
        vLog(CTrace.eType.Exception, "End", "Exception. " + ex);
      }
    }
  }
}
