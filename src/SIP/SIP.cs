using System;

namespace SIP {
  // AddressExceptions are thrown if a construct is called the call
  // fails
  
  public class AddressException : Exception {
    private string msg;
    public AddressException(string msg) {
      this.msg = msg;
    }

    override public string Message {
      get {
	return msg;
      }
    }
  }

  /** This exception is thrown if there are problems parsing a SIP header. */
  public class HeaderException : Exception {
    private string msg;

    public HeaderException(string msg) { 
      this.msg = msg;
    } // constructor

    override public string Message {
      get {
	return msg;
      } // get 
    } // message
  } // HeaderException

  /** This exception is thrown when a complete message is required, but no complete message has been found. */
  public class IncompleteMessageException : Exception {
    // This exception is throws by the incoming message handling framework when 
    // there is not a complete message in the incoming transport buffer.

    public IncompleteMessageException() {
    }
  }

  /** This exception is thrown if there are problems parsing a SIP message */
  public class InvalidMessageException : Exception {
    // This exception is throws by the incoming message handling framework when 
    // a corrupt message is encountered.

    private string message;
    public InvalidMessageException(string message) { 
      this.message = message;
    } // constructor

    override public string Message {
      get {
	return message;
      } // get
    } // get message

  }

  /** This exception is thrown if there is anything wrong in the SDP */
  public class InvalidSDP : Exception {
    /// <summary>
    /// InvalidSDP does not override Message; its text is only in the public error field.
    /// </summary>
    public string error;

    public InvalidSDP(string error) {
      this.error = error;
    }
  }

  /** This exception is thrown if there are problems parsing a SDP packet */
  public class SDPException : Exception {
    private string message;

    public SDPException(string message) {
      this.message = message;
    }
    
    override public string Message {
      get {
	return message;
      }
    }
  }

  /** This exception is thrown if there are transportation problems */
  public class TransportException : Exception {
    private string msg;

    public TransportException(string msg) {
      this.msg = msg;
    }

    override public string Message {
      get {
	return msg;
      }
    }
  }

  /** This exception is thrown when something is wrong with the URI */
  public class URIException : Exception {
    string message;

    public URIException(string message) {
      this.message = message;
    }

    override public string Message {
      get {
	return message;
      }
    }
  }

}
