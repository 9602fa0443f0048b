// Stand-in for the Lync 2010 client's conversations (Microsoft.Lync.Model.Conversation): a
// message "sent" is delivered by appending one record (sender, recipient, subject, importance,
// HTML) to the client's outbox file. Only the members the program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Lync.Model.Conversation
{
  public enum ConversationProperty
  {
    Subject,
    Importance
  }

  public enum ConversationImportance
  {
    Normal,
    High
  }

  public enum ModalityTypes
  {
    InstantMessage
  }

  public enum InstantMessageContentType
  {
    Html
  }

  public class ConversationManager
  {
    readonly LyncClient _objClient;

    internal ConversationManager(LyncClient objClient)
    {
      _objClient = objClient;
    }

    public Conversation AddConversation()
    {
      _objClient.vRequireState(ClientState.SignedIn);
      // No Conversations list is kept and no ConversationAdded event is raised, unlike the SDK's
      // manager.
      return new Conversation(_objClient);
    }
  }

  public class Participant
  {
    internal Participant(Contact objContact)
    {
      Contact = objContact;
    }

    public Contact Contact { get; private set; }
  }

  public class Conversation
  {
    internal readonly LyncClient _objClient;
    internal readonly List<Participant> _lParticipants = new List<Participant>();
    internal readonly Dictionary<ConversationProperty, object> _dProperties = new Dictionary<ConversationProperty, object>();
    internal bool _bEnded;

    internal Conversation(LyncClient objClient)
    {
      _objClient = objClient;
      Modalities = new Dictionary<ModalityTypes, Modality>();
      // Only the instant-message modality is made, whereas the SDK's conversation also carries an
      // audio-video modality.
      Modalities.Add(ModalityTypes.InstantMessage, new InstantMessageModality(this));
    }

    public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }

    public Participant AddParticipant(Contact objContact)
    {
      Participant p = new Participant(objContact);
      _lParticipants.Add(p);
      return p;
    }

    public IAsyncResult BeginSetProperty(ConversationProperty iProperty, object objValue, AsyncCallback cb, object objState)
    {
      return StubAsyncResult.Start(delegate { _dProperties[iProperty] = objValue; }, cb, objState);
    }

    public void EndSetProperty(IAsyncResult ar)
    {
      StubAsyncResult.End(ar);
    }

    public void End()
    {
      // This only sets the flag that makes later sends fail; no state change is raised and nothing
      // leaves the ConversationManager, unlike the SDK, where ending terminates the conversation
      // and removes it.
      _bEnded = true;
    }
  }

  public class Modality
  {
    internal readonly Conversation _objConversation;

    internal Modality(Conversation objConversation)
    {
      _objConversation = objConversation;
    }
  }

  public class InstantMessageModality : Modality
  {
    static readonly object objOutboxLock = new object();
    static readonly Regex rxSipUri = new Regex(@"^sip:[^@\s:;]+@[^@\s:;]+$", RegexOptions.IgnoreCase);

    internal InstantMessageModality(Conversation objConversation) : base(objConversation) { }

    /// <summary>
    /// Every participant must have a sip:user@domain address, or nothing is delivered.
    /// </summary>
    public IAsyncResult BeginSendMessage(IDictionary<InstantMessageContentType, string> dContents, AsyncCallback cb, object objState)
    {
      Conversation c = _objConversation;
      return StubAsyncResult.Start(delegate
      {
        if (c._bEnded)
        {
          throw new LyncClientException("The conversation has ended.", LyncClientException.E_UNEXPECTED);
        }
        c._objClient.vRequireState(ClientState.SignedIn);
        if (c._lParticipants.Count == 0)
        {
          throw new LyncClientException("The conversation has no participant.", LyncClientException.E_INVALIDARG);
        }
        foreach (Participant p in c._lParticipants)
        {
          if (!rxSipUri.IsMatch(p.Contact.Uri ?? ""))
          {
            throw new LyncClientException("Not a sip:user@domain address: " + p.Contact.Uri, LyncClientException.E_INVALIDARG);
          }
        }

        object objSubject;
        object objImportance;
        c._dProperties.TryGetValue(ConversationProperty.Subject, out objSubject);
        if (!c._dProperties.TryGetValue(ConversationProperty.Importance, out objImportance))
        {
          objImportance = ConversationImportance.Normal;
        }
        StringBuilder sb = new StringBuilder();
        foreach (Participant p in c._lParticipants)
        {
          sb.AppendLine("=== Message " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
          sb.AppendLine("From: " + c._objClient.strSelfUri);
          sb.AppendLine("To: " + p.Contact.Uri);
          sb.AppendLine("Subject: " + objSubject);
          sb.AppendLine("Importance: " + objImportance);
          sb.AppendLine("Content-Type: text/html");
          sb.AppendLine(dContents[InstantMessageContentType.Html]);
          sb.AppendLine("=== End");
        }
        lock (objOutboxLock)
        {
          File.AppendAllText(c._objClient._strOutbox, sb.ToString());
        }
      }, cb, objState);
    }

    public void EndSendMessage(IAsyncResult ar)
    {
      StubAsyncResult.End(ar);
    }
  }
}
