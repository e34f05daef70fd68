namespace caltatra.DevTools.Communication.InterfaceControl {
  using System;

  /// <summary>
  /// Class that holds a global progress for a command with many steps.
  /// </summary>
  public class ProgressEventArgs : EventArgs {
    /// <summary>
    /// Stored as given with no range check, so the raiser of the event defines its scale.
    /// </summary>
    public int Progress;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
    /// </summary>
    /// <param name="_progress">The actual progress.</param>
    public ProgressEventArgs(int _progress) {
      Progress = _progress;
    }

  }
}
