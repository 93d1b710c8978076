/*
 * Wraps a native camera handle through write-only properties, each forwarding its value to the
 * matching native setter at once. Two values are cached on the managed side because other setters
 * need them: the sensor width is sent with every FOV call and the focal length with every aperture
 * call. The constructor seeds both caches with 0.036 and 0.035 through the same setters, so those
 * pairs always have a value. Dispose deletes the native camera.
 */
using System;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class Camera : IDisposable
    {
        /// <summary>
        /// The handle is created first so the two default setters below reach the native camera; a
        /// zero handle leaves IsValid false without throwing.
        /// </summary>
        public Camera()
        {
            Ptr = IndigoCamera_Create();
            if (Ptr != IntPtr.Zero)
            {
                m_valid = true;
            }
            // Goes through the SensorWidth setter, so it both reaches native code and fills
            // m_sensor_width for later FOV calls.
            SensorWidth = 0.036;
            FocalLength = 0.035;
        }

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoCamera_Create();

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_Delete(IntPtr camera);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetLensRadius(IntPtr camera, double lens_radius);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetAutofocus(IntPtr camera, bool autofocus);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetExposureDuration(IntPtr camera, double exposure_duration);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetFocusDistance(IntPtr camera, double focus_distance);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetLensSensorDistance(IntPtr camera, double lens_sensor_dist);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetLensShiftRightDistance(IntPtr camera, double lens_shift_right_distance);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetLensShiftUpDistance(IntPtr camera, double lens_shift_up_distance);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetSensorWidth(IntPtr camera, double sensor_width);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetForwards(IntPtr camera, double x, double y, double z);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetUp(IntPtr camera, double x, double y, double z);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetPosition(IntPtr camera, double x, double y, double z);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetFov(IntPtr camera, double fov, double sensor_width);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoCamera_SetAperature(IntPtr camera, double fstop, double focal_length);

        public IntPtr Ptr;
        private bool m_valid = false;

        /// <summary>
        /// Cached copies of the last values sent; nothing reads them except the FOV and Aperature
        /// setters.
        /// </summary>
        private double m_focal_length;
        private double m_sensor_width;

        /// <summary>
        /// Assign this before FOV when both change, since FOV reads the cached width at the moment
        /// it is set.
        /// </summary>
        public double SensorWidth { set { IndigoCamera_SetSensorWidth(Ptr, value); m_sensor_width = value; } }

        /// <summary>
        /// The float is widened to double and sent with the cached sensor width; changing
        /// SensorWidth later does not resend the FOV.
        /// </summary>
        public float FOV { set { IndigoCamera_SetFov(Ptr, value, m_sensor_width); } }

        public Vec3 Position { set { IndigoCamera_SetPosition(Ptr, value.X, value.Y, value.Z); } }

        public Vec3 Up { set { IndigoCamera_SetUp(Ptr, value.X, value.Y, value.Z); } }

        public Vec3 Forward { set { IndigoCamera_SetForwards(Ptr, value.X, value.Y, value.Z); } }

        public double Exposure { set { IndigoCamera_SetExposureDuration(Ptr, value); } }

        /// <summary>
        /// Sent as the f-stop with the cached focal length, so assign FocalLength first:
        /// FocalLength 0.05 then Aperature 2.8 sends (2.8, 0.05), while the reverse order sends
        /// (2.8, 0.035) from the constructor default.
        /// </summary>
        public double Aperature { set { IndigoCamera_SetAperature(Ptr, value, m_focal_length);  } }

        public double LensRadius { set { IndigoCamera_SetLensRadius(Ptr, value);  } }

        public double FocusDistance { set { IndigoCamera_SetFocusDistance(Ptr, value);  } }

        public bool Autofocus { set { IndigoCamera_SetAutofocus(Ptr, value);  } }

        public double LensShiftRight { set { IndigoCamera_SetLensShiftRightDistance(Ptr, value); } }

        public double LensShiftUp { set { IndigoCamera_SetLensShiftUpDistance(Ptr, value); } }

        /// <summary>
        /// The value goes to the native lens-to-sensor-distance setter and is also cached for later
        /// Aperature calls.
        /// </summary>
        public double FocalLength { set { IndigoCamera_SetLensSensorDistance(Ptr, value); m_focal_length = value; } }

        public bool IsValid
        {
            get
            {
                if (Ptr == IntPtr.Zero) return false;
                return m_valid;
            }
            private set { m_valid = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            // Zeroing Ptr makes repeated Dispose calls do nothing further.
            if (Ptr != IntPtr.Zero)
            {
                IndigoCamera_Delete(Ptr);
                Ptr = IntPtr.Zero;
                this.IsValid = false;
            }
            if (bDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        #endregion

    }
}
