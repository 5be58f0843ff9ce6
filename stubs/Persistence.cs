// Stand-in for the host chart: its persistence. IPersistBase is what an extension serializes itself
// through; PersistStream is one working implementation over a stream. The real host is not
// available; this is only what the extension calls.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace DravoTec.NetIEClient.Internal
{
	/// <summary>An object that reads and writes itself with the same sequence of calls.</summary>
	public interface IPersistable
	{
		void Serialize(bool saving, IPersistBase pers);
	}

	[Flags]
	public enum ObjFlags
	{
		None = 0,
		CreateInstance = 4,
		RawData = 16,
		CustomOnly = 32
	}

	/// <summary>What a saved chart holds.</summary>
	[Flags]
	public enum FileContents
	{
		Annotations = 512
	}

	public interface IPersistBase
	{
		ObjFlags Flags { get; }
		int FileVersion { get; set; }
		FileContents FileContents { get; }
		void Serialize(string name, ref int value, int defaultValue);
		void Serialize(string name, ref bool value, bool defaultValue);
		void Serialize(string name, ref float value, float defaultValue);
		void Serialize(string name, ref short value, short defaultValue);
		void Serialize(string name, ref string value);
		void Serialize(string name, ref Color value);
		void Serialize(string name, ref Font value);
		void Serialize(string name, ref Image value);
		object Serialize(string name, Enum value, Enum defaultValue);
		object Serialize(string name, object value);
		object Serialize(string name, object value, string typeName, ObjFlags flags);
	}

	/// <summary>
	/// Writes the entries to a stream, or reads them back, in the order they are serialized. Each
	/// entry is stored under its name, and reading checks the name, so a sequence that differs on
	/// load fails instead of reading wrong values. Objects are stored with their type: nested
	/// IPersistables, lists of them, double[] and Point[].
	/// </summary>
	public class PersistStream : IPersistBase
	{
		readonly BinaryWriter writer;
		readonly BinaryReader reader;

		public PersistStream(Stream stream, bool saving)
		{
			if (saving)
				writer = new BinaryWriter(stream, Encoding.UTF8, true);
			else
				reader = new BinaryReader(stream, Encoding.UTF8, true);
		}

		public ObjFlags Flags { get; set; }
		public int FileVersion { get; set; }
		public FileContents FileContents { get; set; }

		void Name(string name)
		{
			if (writer != null)
				writer.Write(name);
			else if (reader.ReadString() != name)
				throw new InvalidDataException("The stream does not hold the entry " + name + " here.");
		}

		public void Serialize(string name, ref int value, int defaultValue)
		{
			Name(name);
			if (writer != null) writer.Write(value); else value = reader.ReadInt32();
		}

		public void Serialize(string name, ref bool value, bool defaultValue)
		{
			Name(name);
			if (writer != null) writer.Write(value); else value = reader.ReadBoolean();
		}

		public void Serialize(string name, ref float value, float defaultValue)
		{
			Name(name);
			if (writer != null) writer.Write(value); else value = reader.ReadSingle();
		}

		public void Serialize(string name, ref short value, short defaultValue)
		{
			Name(name);
			if (writer != null) writer.Write(value); else value = reader.ReadInt16();
		}

		public void Serialize(string name, ref string value)
		{
			Name(name);
			if (writer != null)
			{
				writer.Write(value != null);
				if (value != null)
					writer.Write(value);
			}
			else
				value = reader.ReadBoolean() ? reader.ReadString() : null;
		}

		/// <summary>Known colours come back as known colours, so they still compare equal.</summary>
		public void Serialize(string name, ref Color value)
		{
			Name(name);
			if (writer != null)
			{
				writer.Write(value.IsKnownColor ? (int)value.ToKnownColor() : 0);
				writer.Write(value.IsEmpty);
				writer.Write(value.ToArgb());
				return;
			}
			int known = reader.ReadInt32();
			bool empty = reader.ReadBoolean();
			int argb = reader.ReadInt32();
			value = known != 0 ? Color.FromKnownColor((KnownColor)known) : empty ? Color.Empty : Color.FromArgb(argb);
		}

		public void Serialize(string name, ref Font value)
		{
			Name(name);
			if (writer != null)
			{
				writer.Write(value != null);
				if (value == null)
					return;
				writer.Write(value.FontFamily.Name);
				writer.Write(value.Size);
				writer.Write((int)value.Style);
				writer.Write((int)value.Unit);
				writer.Write(value.GdiCharSet);
			}
			else if (reader.ReadBoolean())
				value = new Font(reader.ReadString(), reader.ReadSingle(), (FontStyle)reader.ReadInt32(), (GraphicsUnit)reader.ReadInt32(), reader.ReadByte());
			else
				value = null;
		}

		/// <summary>Images are stored as PNG.</summary>
		public void Serialize(string name, ref Image value)
		{
			Name(name);
			if (writer != null)
			{
				using (MemoryStream png = new MemoryStream())
				{
					if (value != null)
						value.Save(png, ImageFormat.Png);
					writer.Write((int)png.Length);
					writer.Write(png.ToArray());
				}
				return;
			}
			int length = reader.ReadInt32();
			value = length == 0 ? null : new Bitmap(new MemoryStream(reader.ReadBytes(length)));
		}

		public object Serialize(string name, Enum value, Enum defaultValue)
		{
			Name(name);
			if (writer != null)
			{
				writer.Write(Convert.ToInt64(value));
				return value;
			}
			return Enum.ToObject(value.GetType(), reader.ReadInt64());
		}

		public object Serialize(string name, object value)
		{
			return Serialize(name, value, null, ObjFlags.None);
		}

		/// <summary>
		/// On load an object of the stored type is read into value when value has that type, and
		/// into a new instance otherwise; null comes back as null.
		/// </summary>
		public object Serialize(string name, object value, string typeName, ObjFlags flags)
		{
			Name(name);
			if (writer == null)
				return Read(value);
			Write(value);
			return value;
		}

		void Write(object value)
		{
			writer.Write(value == null ? "" : value.GetType().AssemblyQualifiedName);
			if (value == null)
				return;
			double[] doubles = value as double[];
			Point[] points = value as Point[];
			IPersistable persistable = value as IPersistable;
			IList list = value as IList;
			if (doubles != null)
			{
				writer.Write(doubles.Length);
				foreach (double d in doubles)
					writer.Write(d);
			}
			else if (points != null)
			{
				writer.Write(points.Length);
				foreach (Point p in points)
				{
					writer.Write(p.X);
					writer.Write(p.Y);
				}
			}
			else if (persistable != null)
				persistable.Serialize(true, this);
			else if (list != null)
			{
				writer.Write(list.Count);
				foreach (object item in list)
					Write(item);
			}
			else
				throw new NotSupportedException("Cannot store a " + value.GetType());
		}

		object Read(object value)
		{
			string typeName = reader.ReadString();
			if (typeName.Length == 0)
				return null;
			Type type = Type.GetType(typeName, true);
			if (type == typeof(double[]))
			{
				double[] doubles = new double[reader.ReadInt32()];
				for (int i = 0; i < doubles.Length; ++i)
					doubles[i] = reader.ReadDouble();
				return doubles;
			}
			if (type == typeof(Point[]))
			{
				Point[] points = new Point[reader.ReadInt32()];
				for (int i = 0; i < points.Length; ++i)
					points[i] = new Point(reader.ReadInt32(), reader.ReadInt32());
				return points;
			}
			object obj = value != null && value.GetType() == type ? value : Activator.CreateInstance(type, true);
			IPersistable persistable = obj as IPersistable;
			if (persistable != null)
			{
				persistable.Serialize(false, this);
				return obj;
			}
			IList list = (IList)obj;
			list.Clear();
			for (int count = reader.ReadInt32(); count > 0; --count)
				list.Add(Read(null));
			return obj;
		}
	}
}
