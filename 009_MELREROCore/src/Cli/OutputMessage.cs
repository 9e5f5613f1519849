/*
 * Holds the immutable text of one console message and whether it is an error, which ConsoleUI uses
 * to pick its colour.
 */
namespace MELRERO.Core.Cli
{
  public sealed class OutputMessage
  {
    private readonly bool
      _isError;

    private readonly string
      _message;

    public OutputMessage( string message, bool isError )
    {
      this._message = message;
      this._isError = isError;
    }

    public bool IsError
    {
      get
      {
        return _isError;
      }
    }

    public string Message
    {
      get
      {
        return _message;
      }
    }
  }
}
