using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace dBadge2_Upgrade_Utility.ResourceModel
{
	// Class providing embedded resource methods
	internal class Resources
	{
		#region Private Fields

		/// <summary>
		/// Cached after the first successful load. It stays null after a failed load, so the next
		/// access tries again and shows the dialog again.
		/// </summary>
		private static Assembly instance;

		#endregion Private Fields

		#region Public Constructors

		/// <summary>
		/// Constructor of Resources class
		/// </summary>
		public Resources() { }

		#endregion Public Constructors

		#region Private Properties

		/// <summary>
		/// Retrieves a resource assembly for the current application
		/// </summary>
		private static Assembly Instance
		{
			get
			{
				try
				{
					// Load the assembly only on the first call to the class, we don't need to load it for every method call
					if (instance == null)
						instance = Assembly.Load(SafeProductName);
				}
				catch (System.Exception)
				{
					// The getter then returns null. The Get methods catch the resulting exception
					// and return null instead of an image, cursor or icon.
					MessageBox.Show(string.Format("Unable to load Assembly [{0}]" + "\n\n" + "Make sure member [SafeProductName] matches current namespace", SafeProductName), "Development Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				return instance;
			}
		}

		#endregion Private Properties

		#region Public Properties

		/// <summary>
		/// Retrieves the product name identifier
		/// </summary>
		public static string SafeProductName
		{
			// Manifest resource names begin with the root namespace, where spaces become
			// underscores. For example, a product name "A B" yields the prefix "A_B".
			get { return Application.ProductName.Replace(' ', '_'); }
		}

		/// <summary>
		/// Retrieves the root folder for images in the resource file
		/// </summary>
		public static string ImageFolder
		{
			// Callers prepend this to a file name and pass the result as the path.
			// "ResourceModel.Images.x.png" resolves to
			// "<SafeProductName>.ResourceModel.Images.x.png".
			get { return "ResourceModel.Images."; }
		}

		/// <summary>
		/// Retrieves the root folder for icons in the resource file
		/// </summary>
		public static string IconFolder
		{
			get { return "ResourceModel.Icons."; }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Entry point for priming the resources; currently performs no work.
		/// </summary>
		public static void Initialise()
		{
		}

		/// <summary>
		/// Loads an bitmap from a relative file path
		/// </summary>
		/// <param name="path">Relative path to the image</param>
		/// <returns>Bitmap object of the file</returns>
		public static Bitmap GetBitmap(string path)
		{
			if (path == null) return null;

			Bitmap bitmap = null;
			try
			{
				// The path uses dots, not slashes, because embedded resource names are
				// dot-separated.
				string resourcePath = SafeProductName + "." + path;
				Stream stream = Instance.GetManifestResourceStream(resourcePath);

				// An unknown resource name gives a null stream, so the method returns null rather
				// than throwing.
				if (stream != null)
				{
					// GDI+ reads from this stream for as long as the bitmap lives, so it is left
					// open here.
					bitmap = (Bitmap)Image.FromStream(stream);
				}
			}
			catch (Exception)
			{
				bitmap = null;
			}

			return bitmap;
		}

		/// <summary>
		/// Loads a Cursor from a relative path
		/// </summary>
		/// <param name="path">Relative path to the cursor</param>
		/// <returns>A Cursor object contain the loaded cursor</returns>
		public static Cursor GetCursor(string path)
		{
			if (path == null) return null;

			Cursor cursor = null;
			try
			{
				using (Stream stream = Instance.GetManifestResourceStream(SafeProductName + "." + path))
				{
					if (stream != null)
					{
						// The cursor is built from the stream's data.
						cursor = new Cursor(stream);
					}
				}
			}
			catch (Exception)
			{
				cursor = null;
			}
			return cursor;
		}

		/// <summary>
		/// Loads an Icon from a relative path
		/// </summary>
		/// <param name="path">Relative path to icon</param>
		/// <returns>Icon object</returns>
		public static Icon GetIcon(string path)
		{
			if (path == null) return null;

			Icon icon = null;
			try
			{
				using (Stream stream = Instance.GetManifestResourceStream(SafeProductName + "." + path))
				{
					if (stream != null)
					{
						icon = new Icon(stream);
					}
				}
			}
			catch (Exception)
			{
				icon = null;
			}

			return icon;
		}

		/// <summary>
		/// Loads a byte[] from a relative path
		/// </summary>
		/// <param name="path">Relative path to file</param>
		/// <returns>byte[] array</returns>
		public static byte[] GetResourceAsBytes(string path)
		{
			byte[] data = null;

			try
			{
				using (Stream stream = Instance.GetManifestResourceStream(SafeProductName + "." + path))
				{
					// The whole resource is read into a single array sized from the stream length.
					int length = (int)stream.Length;
					data = new byte[length];
					stream.Read(data, 0, length);
				}
			}
			catch (Exception ex)
			{
				ex.Message.ToLower();
			}

			return data;
		}

		#endregion Public Methods
	}
}
