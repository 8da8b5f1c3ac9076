using System;
using mivaVel.Resources;

namespace Notebook.Resources
{
	/// <summary>
	/// This is a 'static' class containing Uri properties to all of the
	/// images that are used within this application
	/// </summary>
	internal class ImageLibrary : ImageLibraryBase
	{
		/// <summary>
		/// Helper function to get the resource uri of an image in this assembly
		/// </summary>
		/// <param name="resourcePath">path of the resource</param>
		/// <returns>the Uri of the resource in this assembly</returns>
		static new private System.Uri GetResourceUri(string resourcePath)
		{
			// The part of the full assembly name before the first comma is the simple name used to
			// build the resource Uri.
			string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',')[0];
			// Every image is looked up under the Images folder of this assembly, so a new image
			// must be placed there.
			return mivaVel.Resources.ResourceHelper.GetAssemblyResourceUri(assemblyName, "Images/" + resourcePath);
		}

		///<summary>
		/// Get the Uri of the Background.png image
		///</summary>
		static public Uri Background
		{
			// A new Uri is built on each get, so callers that need it repeatedly may keep the
			// result.
			get { return GetResourceUri("Background.png"); }
		}

		///<summary>
		/// Get the Uri of the Background16x9.png image
		///</summary>
		static public Uri Background16x9
		{
			get { return GetResourceUri("Background16x9.png"); }
		}

		///<summary>
		/// Get the Uri of the CircleMask.png image
		///</summary>
		static public Uri CircleMask
		{
			get { return GetResourceUri("CircleMask.png"); }
		}

		///<summary>
		/// Get the Uri of the Notebook_File.png image
		///</summary>
		static public Uri Notebook_File
		{
			get { return GetResourceUri("Notebook_File.png"); }
		}
	}
}
