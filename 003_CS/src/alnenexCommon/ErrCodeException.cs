/*
 * Exception that carries an integer ErrCode next to its message. ErrCode is -1 when it isn't given
 * and 0 with the parameterless constructor.
 */
using System;

public class ErrCodeException : Exception
{
  public int ErrCode {get;}
    public ErrCodeException () : base ()
    {
    }

    public ErrCodeException (string AMessage, int AErrCode = -1) : base (AMessage)
    {
      ErrCode = AErrCode;
    }
    public ErrCodeException (string AMessage, Exception AInnerException, int AErrCode = -1) : base (AMessage, AInnerException)
    {
      ErrCode = AErrCode;
    }
}
