/*
 * Changes the game's per-tick transfer limit for I/O ports by rewriting IoPort's static
 * MAX_TRANSFER_PER_TICK field through reflection. The single instance remembers the value found
 * before its first change, so ResetToDefault can restore it. It also tracks the value last read
 * back from the field.
 */
using System;
using System.Reflection;
using Mafi;
using Mafi.Core.Ports.Io;

namespace EVVANOR.StorageMOD.Core
{
    public sealed class EVVANORIoPortHook
    {
        private static readonly System.Lazy<EVVANORIoPortHook> _instance =
            new System.Lazy<EVVANORIoPortHook>(() => new EVVANORIoPortHook());

        public static EVVANORIoPortHook Instance => _instance.Value;

        /// <summary>
        /// Both fields start at 3 until the game field is first read. The original is taken from
        /// the game only while it still equals 3 and nothing has been written yet.
        /// </summary>
        private int _originalMaxTransfer = 3;
        private int _currentMaxTransfer = 3;
        private bool _isHooked = false;

        private EVVANORIoPortHook()
        {
        }

        public int CurrentMaxTransfer => _currentMaxTransfer;
        public int OriginalMaxTransfer => _originalMaxTransfer;
        public bool IsHooked => _isHooked;

        public bool SetMaxTransferPerTick(int newMaxTransfer)
        {
            if (newMaxTransfer < 1)
            {
                Log.Error(string.Format("[EVVANOR] MaxTransferPerTick must be at least 1, got {0}", newMaxTransfer));
                return false;
            }

            try
            {
                var field = typeof(IoPort).GetField("MAX_TRANSFER_PER_TICK", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null)
                {
                    Log.Error("[EVVANOR] Failed to find MAX_TRANSFER_PER_TICK field");
                    return false;
                }

                int currentMaxTransfer = ((Quantity)field.GetValue(null)).Value;

                // For example, if the game field holds 5 on the first call, the original becomes
                // 5. Later calls keep that value, because _isHooked is set once the field has been
                // written.
                if (_originalMaxTransfer == 3 && !_isHooked)
                {
                    _originalMaxTransfer = currentMaxTransfer;
                }

                if (currentMaxTransfer != newMaxTransfer)
                {
                    field.SetValue(null, new Quantity(newMaxTransfer));
                    
                    // The field is read back instead of trusting the write. The value read is
                    // recorded even when it differs from the request, and in that case the method
                    // returns false.
                    int actual = ((Quantity)field.GetValue(null)).Value;
                    _currentMaxTransfer = actual;
                    _isHooked = true;

                    if (actual != newMaxTransfer)
                    {
                        Log.Error(string.Format("[EVVANOR] Throughput update failed: requested={0}, actual={1}", 
                            newMaxTransfer, actual));
                        return false;
                    }
                    return true;
                }
                else
                {
                    // Nothing is written when the field already holds the requested value, and the
                    // call still counts as a success.
                    _currentMaxTransfer = currentMaxTransfer;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] Failed to update throughput: " + ex.Message);
                return false;
            }
        }

        public bool ResetToDefault()
        {
            return SetMaxTransferPerTick(_originalMaxTransfer);
        }
    }
}
