/*
 * Exposes static entry points into the native wrapper library for building default scene content
 * (lighting, material, sun-sky, plane) under a root handle and writing a mesh node to a file. It
 * also finds the directory of the running assembly.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Indigo
{
    public class API
    {
        /// <summary>
        /// Library name used by the imports in this class; the other wrapper classes repeat the
        /// same literal in their own imports.
        /// </summary>
        public const string IndigoWrapperPath = "IndigoAPI.dll";

        [DllImport(IndigoWrapperPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void indigo_create_dummy_lighting();

        [DllImport(IndigoWrapperPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void indigo_create_default_material(IntPtr root);

        [DllImport(IndigoWrapperPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void indigo_create_sunsky(IntPtr root);

        [DllImport(IndigoWrapperPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void indigo_create_plane(IntPtr root);

        [DllImport(IndigoWrapperPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void indigo_write_mesh_to_file(IntPtr mesh_node, string path);

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so its path is percent-escaped; unescaping turns "%20"
                // back into a space before the directory part is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return System.IO.Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Public wrapper around the private import, which takes no handle.
        /// </summary>
        public static void create_dummy_lighting()
        {
            indigo_create_dummy_lighting();
        }

    }
}
