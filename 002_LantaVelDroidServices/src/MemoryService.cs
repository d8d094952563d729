/*
 * Rates memory by comparing the Java runtime's free heap with an eighth of its current total,
 * after a managed collection.
 */
using System;
using Java.Lang;
using Syvatec.Forms.Services;
using Xamarin.Forms;

namespace LantaVel.Droid.Services
{
  public class MemoryService : IMemoryService
  {
    Color IMemoryService.GetMemoryStatus()
    {
      System.GC.Collect();
      var runtime = Runtime.GetRuntime();
      double total_mem_size = runtime.FreeMemory();
      double threshold = (runtime.TotalMemory() / 8f);

      // With a 64 MB total the threshold is 8 MB: 5 MB free gives red, 20 MB orange, 30 MB green.
      if (total_mem_size < threshold)
        return Color.Red;
      else if (total_mem_size < (3 * threshold))
        return Color.Orange;
      else
        return Color.Green;
    }
  }
}
