/*
 * Draws a fixed full-screen text layout on the console for a derived class. The banner sits on row
 * 0, the current task on row 1 and a separator on row 2, with messages from row 3 down. A second
 * separator, the progress line and the status line are placed relative to the bottom of the
 * window. AddMessage and AddErrorMessage only queue text in a bounded OutputMessageSpool; nothing
 * appears until RenderMessages or Render runs. Each drawing step positions the cursor, sets
 * colours from the virtual properties, writes width-padded rows through WriteFullLine and leaves
 * the default colours set, all under one shared lock.
 */
using System;
using System.Globalization;
using System.Text;

namespace MELRERO.Core.Cli
{
  public class ConsoleUI
  {
    /// <summary>
    /// Holds at most WindowHeight - 7 messages, exactly the rows between the top separator and the
    /// bottom one. For example, a height of 30 gives capacity 23, which fills rows 3 to 25 and puts
    /// the separator at 26.
    /// </summary>
    private readonly OutputMessageSpool
      _messageSpool;

    /// <summary>
    /// Set once in the constructor; every Render method then returns at once, while messages are
    /// still added to the spool.
    /// </summary>
    private readonly bool _suppressOutput;

    /// <summary>
    /// Guards each cursor, colour and write sequence; lock is re-entrant on one thread, so Render
    /// can call the other locking methods.
    /// </summary>
    private readonly object
      _syncObject = new object();

    private ConsoleColor _bannerBackgroundColor = ConsoleColor.Blue;

    private ConsoleColor _bannerForegroundColor = ConsoleColor.Yellow;

    private string _consoleUIBanner;

    private string _consoleUICurrentTask;

    private string
      _consoleUIStatusMessage;

    /// <summary>
    /// Background colours left unset default to ConsoleColor.Black, the zero value of the enum.
    /// </summary>
    private ConsoleColor _currentTaskBackgroundColor;

    private ConsoleColor _currentTaskForegroundColor = ConsoleColor.Yellow;

    private ConsoleColor _defaultBackgroundColor;

    private ConsoleColor _defaultForegroundColor = ConsoleColor.White;

    private ConsoleColor
      _messageSpoolBackgroundColor;

    private ConsoleColor
      _messageSpoolErrorForegroundColor = ConsoleColor.Red;

    private ConsoleColor _messageSpoolForegroundColor = ConsoleColor.Gray;

    private ConsoleColor _progressBackgroundColor;

    private ConsoleColor _progressBarColor = ConsoleColor.Green;

    private ConsoleColor _progressForegroundColor = ConsoleColor.Gray;

    private ConsoleColor _separatorBackgroundColor;

    private ConsoleColor _separatorForegroundColor = ConsoleColor.Blue;

    protected ConsoleUI()
    {
      // Used only when the window height cannot be read, and in that case output is suppressed
      // anyway.
      int _numLines = 50;

      try
      {
        // Seven rows are reserved, three at the top and four at the bottom. A height of 7 or less,
        // or an IOException from reading WindowHeight with no console attached, switches output
        // off; the thrown exception only exists to reach the catch below.
        _numLines = Console.WindowHeight > 7 ? Console.WindowHeight - 7 : throw new System.IO.IOException( "No console window to draw on." );
      }
      catch (System.IO.IOException)
      {
        this._suppressOutput = true;
      }

      _messageSpool = new OutputMessageSpool( _numLines );
    }

    /// <summary>
    /// The drawing methods read these virtual properties rather than the fields, so a subclass can
    /// assign or override any colour or text.
    /// </summary>
    protected virtual ConsoleColor BannerBackgroundColor
    {
      get
      {
        return _bannerBackgroundColor;
      }
      set
      {
        _bannerBackgroundColor = value;
      }
    }

    protected virtual ConsoleColor BannerForegroundColor
    {
      get
      {
        return _bannerForegroundColor;
      }
      set
      {
        _bannerForegroundColor = value;
      }
    }

    protected virtual string ConsoleUIBanner
    {
      get
      {
        return _consoleUIBanner;
      }
      set
      {
        _consoleUIBanner = value;
      }
    }

    protected virtual string CurrentTask
    {
      get
      {
        return _consoleUICurrentTask;
      }
      set
      {
        _consoleUICurrentTask = value;
      }
    }

    protected virtual ConsoleColor CurrentTaskBackgroundColor
    {
      get
      {
        return _currentTaskBackgroundColor;
      }
      set
      {
        _currentTaskBackgroundColor = value;
      }
    }

    protected virtual ConsoleColor CurrentTaskForegroundColor
    {
      get
      {
        return _currentTaskForegroundColor;
      }
      set
      {
        _currentTaskForegroundColor = value;
      }
    }

    protected virtual ConsoleColor DefaultBackgroundColor
    {
      get
      {
        return _defaultBackgroundColor;
      }
      set
      {
        _defaultBackgroundColor = value;
      }
    }

    protected virtual ConsoleColor DefaultForegroundColor
    {
      get
      {
        return _defaultForegroundColor;
      }
      set
      {
        _defaultForegroundColor = value;
      }
    }

    protected virtual ConsoleColor MessageSpoolBackgroundColor
    {
      get
      {
        return _messageSpoolBackgroundColor;
      }
      set
      {
        _messageSpoolBackgroundColor = value;
      }
    }

    protected virtual ConsoleColor MessageSpoolErrorForegroundColor
    {
      get
      {
        return _messageSpoolErrorForegroundColor;
      }
      set
      {
        _messageSpoolErrorForegroundColor = value;
      }
    }

    protected virtual ConsoleColor MessageSpoolForegroundColor
    {
      get
      {
        return _messageSpoolForegroundColor;
      }
      set
      {
        _messageSpoolForegroundColor = value;
      }
    }

    protected virtual ConsoleColor ProgressBackgroundColor
    {
      get
      {
        return _progressBackgroundColor;
      }
      set
      {
        _progressBackgroundColor = value;
      }
    }

    protected virtual ConsoleColor ProgressBarColor
    {
      get
      {
        return _progressBarColor;
      }
      set
      {
        _progressBarColor = value;
      }
    }

    protected virtual ConsoleColor ProgressForegroundColor
    {
      get
      {
        return _progressForegroundColor;
      }
      set
      {
        _progressForegroundColor = value;
      }
    }

    protected virtual ConsoleColor SeparatorBackgroundColor
    {
      get
      {
        return _separatorBackgroundColor;
      }
      set
      {
        _separatorBackgroundColor = value;
      }
    }

    protected virtual ConsoleColor SeparatorForegroundColor
    {
      get
      {
        return _separatorForegroundColor;
      }
      set
      {
        _separatorForegroundColor = value;
      }
    }

    protected virtual string StatusMessage
    {
      get
      {
        return _consoleUIStatusMessage;
      }

      set
      {
        _consoleUIStatusMessage = value;
      }
    }

    /// <summary>
    /// Flagged as an error so RenderMessages draws it in MessageSpoolErrorForegroundColor.
    /// </summary>
    protected virtual void AddErrorMessage( string message )
    {
      OutputMessage _absMessage = new OutputMessage(message, true );

      _messageSpool.Add( _absMessage );
    }

    protected virtual void AddMessage( string message )
    {
      OutputMessage _absMessage = new OutputMessage(message, false );

      _messageSpool.Add( _absMessage );
    }

    protected virtual void ClearScreen()
    {
      Console.Clear();
    }

    /// <summary>
    /// Draws the progress bar at 0 percent, so callers showing progress must call RenderProgress
    /// again afterwards.
    /// </summary>
    protected virtual void Render()
    {
      if ( _suppressOutput )
      {
        return;
      }

      lock ( _syncObject )
      {
        RenderBanner();
        RenderCurrentTask();
        RenderMessages();
        RenderProgress( 0 );
        RenderStatus();
      }
    }

    protected virtual void RenderBanner()
    {
      if ( _suppressOutput )
      {
        return;
      }

      lock ( _syncObject )
      {
        Console.SetCursorPosition( 0, 0 );
        Console.BackgroundColor = BannerBackgroundColor;
        Console.ForegroundColor = BannerForegroundColor;
        WriteFullLine( ConsoleUIBanner );
        ResetDefaultColors();
      }
    }

    /// <summary>
    /// The task is stored only when output is not suppressed. RenderProgress also reads CurrentTask
    /// for its label.
    /// </summary>
    protected virtual void RenderCurrentTask( string currentTask )
    {
      if ( _suppressOutput )
      {
        return;
      }

      CurrentTask = currentTask;
      RenderCurrentTask();
    }

    protected virtual void RenderCurrentTask()
    {
      if ( _suppressOutput )
      {
        return;
      }

      lock ( _syncObject )
      {
        Console.SetCursorPosition( 0, 1 );
        Console.ForegroundColor = CurrentTaskForegroundColor;
        Console.BackgroundColor = CurrentTaskBackgroundColor;
        WriteFullLine( CurrentTask );
        RenderSeparator( 2 );
        ResetDefaultColors();
      }
    }

    protected virtual void RenderMessages()
    {
      if ( _suppressOutput )
      {
        return;
      }

      lock ( _syncObject )
      {
        // The spool keeps the newest message first, so walking from the last index to 0 puts the
        // oldest on row 3. For example, adding A, B, C gives [C, B, A], which draws A on row 3, B
        // on row 4 and C on row 5.
        int _currentRow = 3;
        int _currentMessageIndex = _messageSpool.Messages.Count - 1;

        while ( _currentMessageIndex >= 0 )
        {
          Console.SetCursorPosition( 0, _currentRow );

          Console.BackgroundColor = DefaultBackgroundColor;

          Console.ForegroundColor =
            _messageSpool
              .Messages[ _currentMessageIndex ].IsError
                ? MessageSpoolErrorForegroundColor
                : MessageSpoolForegroundColor;

          WriteFullLine( _messageSpool.Messages[ _currentMessageIndex ].Message );

          _currentMessageIndex--;
          _currentRow++;
        }

        ResetDefaultColors();
      }
    }

    protected virtual void RenderProgress( int percentComplete )
    {
      if ( _suppressOutput )
      {
        return;
      }

      lock ( _syncObject )
      {
        // Rows come from the current window height on each call: the separator goes at H - 4 and
        // the progress line at H - 3.
        RenderSeparator( Console.WindowHeight - 4 );

        Console.BackgroundColor = ProgressBackgroundColor;
        Console.ForegroundColor = ProgressForegroundColor;

        Console.SetCursorPosition( 0, Console.WindowHeight - 3 );

        string progressText
          = string.Format( CultureInfo.CurrentCulture, Core.Properties.Resources.ConsoleUIPercentComplete, CurrentTask, (object)percentComplete );

        // Columns left after the label minus one, scaled by integer division. For example, width
        // 80 and a 29-character label give 50 columns; at 40 percent, 50 * 40 / 100 = 20 filled
        // cells.
        uint _numBars = ( uint ) ( Console.WindowWidth - progressText.Length - 1 );

        _numBars = ( uint ) ( _numBars * percentComplete );
        _numBars = _numBars/100;

        Console.Write( progressText );

        Console.ForegroundColor = ProgressBarColor;
        Console.BackgroundColor = ProgressBarColor;

        // Each column is written as a space, so only its background shows. The first _numBars
        // columns take ProgressBarColor and the rest the defaults.
        for ( int column = 0; column < (Console.WindowWidth - progressText.Length - 1); column++ )
        {
          if ( column < _numBars )
          {
            Console.ForegroundColor = ProgressBarColor;
            Console.BackgroundColor = ProgressBarColor;
          }
          else
          {
            Console.ForegroundColor = DefaultForegroundColor;
            Console.BackgroundColor = DefaultBackgroundColor;
          }

          Console.Write( ' ' );
        }

        ResetDefaultColors();
      }
    }

    protected virtual void RenderSeparator( int row )
    {
      if ( _suppressOutput )
      {
        return;
      }

      lock ( _syncObject )
      {
        Console.SetCursorPosition( 0, row );
        Console.BackgroundColor = SeparatorBackgroundColor;
        Console.ForegroundColor = SeparatorForegroundColor;

        StringBuilder _separatorText = new StringBuilder();
        _separatorText.Append(Convert.ToChar(0x2550), Console.WindowWidth);

        WriteFullLine( _separatorText.ToString() );

        ResetDefaultColors();
      }
    }

    protected virtual void RenderStatus( string statusMessage )
    {
      if ( _suppressOutput )
      {
        return;
      }

      lock ( _syncObject )
      {
        StatusMessage = statusMessage;
        RenderStatus();
      }
    }

    protected virtual void RenderStatus()
    {
      if ( _suppressOutput )
      {
        return;
      }

      lock ( _syncObject )
      {
        // The defaults are reset before writing, so the status row always uses them.
        Console.SetCursorPosition( 0, Console.WindowHeight - 2 );
        ResetDefaultColors();
        WriteFullLine( StatusMessage );
      }
    }

    protected void ResetDefaultColors()
    {
      Console.BackgroundColor = DefaultBackgroundColor;
      Console.ForegroundColor = DefaultForegroundColor;
    }

    /// <summary>
    /// Pads with spaces or truncates so each write covers one full window width and overwrites the
    /// old row. For example, at width 80, "Done" gets 76 spaces and a 100-character string keeps
    /// its first 80. A null string yields a blank row, and callers perform the suppression check.
    /// </summary>
    protected virtual void WriteFullLine( string output )
    {
      StringBuilder _output = new StringBuilder( output );

      if ( _output.Length < Console.WindowWidth )
      {
        _output.Append(' ', Console.WindowWidth - _output.Length);
      }
      else
      {
        _output.Length = Console.WindowWidth;
      }

      Console.Write( _output.ToString() );
    }
  }
}
