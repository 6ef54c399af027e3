/*
 * Snapshot of device, graphics, processor, screen and engine details, read from UnityEngine's
 * SystemInfo, Screen and Application when the object is constructed; the log data creator attaches
 * it as ExtraData.
 */
using UnityEngine;

namespace MideRel.InfraClient.Logging.Data
{
    public class DefaultExtraClientLogData  
    {
        //DEVICE

        public string DeviceModel;
        public string DeviceName;
        public string DeviceType;
        public string UDID;

		//GENERAL
		
		public float DPI;
		public string GraphicsDeviceName;
		public string GraphicsDeviceVendor;
		/// <summary>
		/// Memory sizes here are in megabytes, as SystemInfo reports them.
		/// </summary>
		public int GraphicsMemorySize;
		public int GraphicsPixelFillrate;
		public int MaxTextureSize;

		//PROCESSOR
		public int ProcessorCount;
		public string ProcessorType;

		//RESOLUTION
		public int ResolutionHeight;
		public int ResolutionWidth;

		public int SystemMemorySize;
		public string UnityVersion;
		
        public DefaultExtraClientLogData()
        {
            DeviceModel = SystemInfo.deviceModel;
            DeviceName = SystemInfo.deviceName;
            DeviceType = SystemInfo.deviceType.ToString();
            UDID = ZalvaTor.GetUniqueIdentifier();

            SystemMemorySize = SystemInfo.systemMemorySize;
				
			GraphicsDeviceName = SystemInfo.graphicsDeviceName;
			GraphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
			GraphicsMemorySize = SystemInfo.graphicsMemorySize;
			
			ProcessorCount = SystemInfo.processorCount;
			ProcessorType = SystemInfo.processorType;

        
            // Taken from the display's current resolution, not from the size of the game window.
            ResolutionWidth = Screen.currentResolution.width;
            ResolutionHeight = Screen.currentResolution.height;
        
            // Screen.dpi can be 0 when the platform cannot report it.
            DPI = Screen.dpi;

			MaxTextureSize = SystemInfo.maxTextureSize;
			
			UnityVersion =  UnityEngine.Application.unityVersion;
        }
    }
}
