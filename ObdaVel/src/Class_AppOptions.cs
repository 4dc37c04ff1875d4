namespace ObdaVel
{
  /// <summary>
  /// Used for the to hold readers and associated biometrics
  /// </summary>
  class Class_AppOptions
  {
    /// <summary>
    /// Set true while a row is open for editing or marked for removal; the reader window saves only
    /// rows where it is true.
    /// </summary>
    public bool Yes_Bool { get; set; }
    public static bool No_Bool { get; set; }
    public string str_name { get; set; }
    public string Reference { get; set; }
    public string IP { get; set; }
    public string bio_name { get; set; }
    public string bio_type { get; set; }
  } // End Of Class_AppOptions
} // eND of namespace
