/// <summary>
/// Marks a frame that is sent to the device (OutgoingFrame); no member of it is used.
/// </summary>
internal interface ISendableFrame
{
}
