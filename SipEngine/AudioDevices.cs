/// <summary>
/// Holds no state; its only member is an empty parameterless constructor.
/// </summary>
public class AudioDevices
{
     public AudioDevices() { }
};
