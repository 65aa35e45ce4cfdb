/*
 * Wraps the native "HurryDog" library through P/Invoke. Init stores the caller's callback, starts
 * the native side, registers CSharpCallback and requests version 1. The native side then reports
 * back with dash-separated messages whose first field picks the case: "0" sets the version, "1"
 * stores every field as the floor list, and "2" forwards the second field to the outer callback.
 * DesRules needs a "1" message to have filled the floor list first; it sends the key and encrypted
 * text, submits each numeric floor, and then uninitializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace AppCenter.HuryyDog
{
    /// <summary>
    /// 加密狗API
    /// </summary>
    public class HurryDog
    {
        /// <summary>
        /// Held in a static field so the delegate stays referenced, and is not collected, while
        /// native code keeps its function pointer.
        /// </summary>
        private static CSharpDelegate csharp_delegate;                                  // 委托
        private static DelegateHurryDogCallBack out_delegate;                           // 外层委托
        /// <summary>
        /// Null until a "1" message arrives; index 0 holds the "1" tag itself.
        /// </summary>
        private static List<string> floors;                                             // 层数
        private static int version;                                                     // 版本号
        /// <summary>
        /// Indexed by the parsed floor number, so only values 0 to 4 map to a key.
        /// </summary>
        private static string[] floor_keys = new string[] { "floor_door", "floor_netbar", "floor_yunpc", "floor_bigdata", "floor_sundry" };     // 二级key
        private static string des_key = "YOUR-DES-KEY";                                 // 一级key

        [DllImport("HurryDog", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetCallback(IntPtr callback);

        [DllImport("HurryDog", CallingConvention = CallingConvention.StdCall)]
        private static extern bool init();

        [DllImport("HurryDog", CallingConvention = CallingConvention.StdCall)]
        private static extern void uninit();

        [DllImport("HurryDog", CallingConvention = CallingConvention.StdCall)]
        private static extern bool climp_version(uint version);

        [DllImport("HurryDog", CallingConvention = CallingConvention.StdCall)]
        private static extern bool climp_opr(string key, string raw);

        [DllImport("HurryDog", CallingConvention = CallingConvention.StdCall)]
        private static extern bool climp_floor(uint floor, string floor_key, bool bool_last_floor);

        /// <summary>
        /// 初始化加密狗
        /// </summary>
        /// <param name="cb">回调事件</param>
        /// <returns></returns>
        public static bool Init(DelegateHurryDogCallBack cb)
        {
            // Stored before registration so it is already set when the native side can first
            // invoke the callback.
            out_delegate = cb;
            // On failure nothing is registered and false is returned.
            if (!init()) return false;
            csharp_delegate = new CSharpDelegate(CSharpCallback);
            SetCallback(Marshal.GetFunctionPointerForDelegate(csharp_delegate));
            if (!climp_version(1)) return false;
            return true;
        }

        /// <summary>
        /// 加密回调
        /// </summary>
        /// <param name="some"></param>
        private static void CSharpCallback(string some)
        {
            // Only sp[1] is used, so for "2-a-b" the outer callback receives just "a".
            var sp = some.Split('-');
            if (sp[0] == "0")                                                           //解析版本号
            {
                version = Convert.ToInt32(sp[1]);
            }
            else if (sp[0] == "1")                                                      //解析层数
            {
                floors = sp.ToList();
            }
            else if (sp[0] == "2")                                                      //回调数据
            {
                out_delegate(sp[1]);
            }
        }

        /// <summary>
        /// 解密管理
        /// </summary>
        /// <param name="encryptString"></param>
        /// <returns></returns>
        public static bool DesRules(string encryptString)
        {
            climp_opr(des_key, encryptString);
            // Index 0 and the last element are skipped. For floors ["1","3","0","x"]: i=2 calls
            // climp_floor(0,"floor_door",false), then i=1 calls
            // climp_floor(3,"floor_bigdata",true).
            for (int i = floors.Count - 2; i > 0; i--)
            {
                int j = 0;
                // Entries that are not integers are skipped.
                if (int.TryParse(floors[i], out j))
                    climp_floor((uint)j, floor_keys[j], i == 1 ? true : false);
            }
            // Ends the native session, so Init must run again before further calls; true is
            // returned whatever the native calls reported.
            uninit();
            return true;
        }

        /// <summary>
        /// Cdecl matches the convention declared for SetCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CSharpDelegate(string some); // 回调函数
    }

    public delegate void DelegateHurryDogCallBack(string data);                         // 外层回调
}
