/*
 * Decodes one received frame into thirteen text fields exposed through Record. The constructor
 * reads each field in turn by its field number, decodes the bytes as ASCII, stores the filled
 * record, then copies the source's timestamp. Failures are logged and swallowed.
 */
using System;
using System.Text;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

internal sealed class FrameDecoder2 : FrameDataBase
{
	public FrameDecoder2.FrameFields Record { get; private set; }

	public FrameDecoder2(IFrameSource frameData) : base(frameData, (ReplyCode)(ushort)ConstantTable.Get(10))
	{
		try
		{
			// The source must also implement IFrameData, and later IPublishable; otherwise the
			// cast throws and the catch logs it.
			IFrameData data = (IFrameData)frameData;
			FrameDecoder2.FrameFields fields = new FrameDecoder2.FrameFields();
			fields.Label = ReadText(data, ConstantTable.Get(11));
			fields.Code = ReadText(data, ConstantTable.Get(11));
			fields.Source = ReadText(data, ConstantTable.Get(8));
			fields.Target = ReadText(data, ConstantTable.Get(8));
			fields.Unit = ReadText(data, ConstantTable.Get(8));
			fields.Station = ReadText(data, ConstantTable.Get(11));
			fields.Channel = ReadText(data, ConstantTable.Get(5));
			fields.Mode = ReadText(data, ConstantTable.Get(5));
			fields.Status = ReadText(data, ConstantTable.Get(5));
			fields.Serial = ReadText(data, ConstantTable.Get(4));
			fields.Latitude = ReadText(data, ConstantTable.Get(33));
			fields.Longitude = ReadText(data, ConstantTable.Get(33));
			fields.Altitude = ReadText(data, ConstantTable.Get(33));
			// Assigned only after every read succeeds, so a partially filled record is never
			// exposed.
			this.Record = fields;
			base.SetTimestamp(((IPublishable)frameData).Timestamp);
		}
		catch (Exception ex)
		{
			// Not rethrown: callers get a constructed object whose Record may still be null.
			Log.Instance<FrameDecoder2>(this).Error(ex.Message, ex);
		}
	}

	private static string ReadText(IFrameData data, int field)
	{
		byte[] bytes = FrameAccessor.GetValue(data, field);
		return Encoding.ASCII.GetString(bytes, ConstantTable.Get(1), bytes.Length);
	}

	/// <summary>
	/// Each member holds raw frame text; coordinates are not parsed into numbers.
	/// </summary>
	public class FrameFields
	{
		public string Label;
		public string Code;
		public string Source;
		public string Target;
		public string Unit;
		public string Station;
		public string Channel;
		public string Mode;
		public string Status;
		public string Serial;
		public string Latitude;
		public string Longitude;
		public string Altitude;
	}
}
