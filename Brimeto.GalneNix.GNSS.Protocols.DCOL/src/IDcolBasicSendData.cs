using Brimeto.GalneNix.Device.Framework.Basic;

/// <summary>
/// A command of this protocol that can be framed and sent.
/// </summary>
internal interface IDcolBasicSendData : IBasicSendData
{
}
