/*
 * Times named blocks in static lists: BlockStart pushes a block stamped with DateTime.Now,
 * BlockEnd stops the newest and moves it to the finished list, and Results formats and drains that
 * list.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common
{
  public class Profiler
  {
    /// <summary>
    /// Static, so every caller shares one stack of open blocks.
    /// </summary>
    private static List<Profiler.ProfilerBlock> _activeBlocks = new List<ProfilerBlock>();
    private static List<Profiler.ProfilerBlock> _blocks = new List<ProfilerBlock>();

    public static void BlockStart(string blockName)
    {
      _activeBlocks.Add(new ProfilerBlock(blockName));
    }

    /// <summary>
    /// Closes the most recently started block, so nested blocks must end innermost first; with none
    /// open it does nothing.
    /// </summary>
    public static void BlockEnd()
    {
      int index = _activeBlocks.Count - 1;
      if (index < 0)
        return;

      ProfilerBlock block = _activeBlocks[index];
      block.Stop();

      _blocks.Add(block);
      _activeBlocks.RemoveAt(index);
    }

    public static IList<string> Results()
    {  
      List<string> profiles = new List<string>();
      TimeSpan duration;
      string text;

      foreach (ProfilerBlock block in _blocks)
      {
        duration = block.Duration;
        // Blocks measuring zero time are dropped from the report.
        if (duration <= TimeSpan.Zero)
          continue;
        
        text = string.Format("", new object[0]);
        text += block.Name;
        text += " : ";
        text += duration;

        profiles.Add(text);
      }

      // Clearing here means each finished block is reported only once.
      _blocks.Clear();

      return profiles;
    }

    public static string Result()
    {
      string text = string.Empty;
      foreach(string result in Results())
      {
        text += result;
        text += "\n";
      }
      
      return text;
    }

    class ProfilerBlock
    {
      public DateTime _end;
      private DateTime _start;
      private string _name;

      public ProfilerBlock(string name)
      {
        _name = name;
        _start = DateTime.Now;
      }
      
      public string Name
      {
        get
        {
          return _name;
        }
      }

      public TimeSpan Duration
      {
        get
        {
          return _end - _start;
        }
      }

      public void Stop()
      {
        _end = DateTime.Now;
      }
    }
  }
}
