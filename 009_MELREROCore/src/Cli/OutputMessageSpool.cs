/*
 * Keeps a bounded, newest-first list of messages: Add trims the oldest entries and then inserts at
 * index 0, and Messages returns a copy.
 */
using System.Collections.Generic;

namespace MELRERO.Core.Cli
{
  public sealed class OutputMessageSpool
  {
    private readonly List<OutputMessage>
      _spool;

    private int _capacity;

    public OutputMessageSpool( int capacity )
    {
      _capacity = capacity;
      _spool = new List<OutputMessage>();
    }

    public int Capacity
    {
      get
      {
        return _capacity;
      }
      set
      {
        _capacity = value;
        Resize();
      }
    }

    public IList<OutputMessage> Messages
    {
      get
      {
        return new List<OutputMessage>( _spool );
      }
    }

    public void Add( OutputMessage message )
    {
      Resize();
      _spool.Insert( 0, message );
    }

    /// <summary>
    /// Trims to capacity - 1 to leave one free slot. For example, with capacity 3 and count 3,
    /// RemoveRange(2, 1) leaves 2, and the insert brings it back to 3.
    /// </summary>
    private void Resize()
    {
      if ( _spool.Count >= _capacity )
      {
        _spool.RemoveRange( _capacity - 1, ( ( _spool.Count - _capacity ) + 1 ) );
      }
    }
  }
}
