/*
 * Three values, all, on_active and never; no behaviour is attached here.
 */
namespace InteractiveGameClientWPF.Feature;

public enum CaptureNotifyModeType
{
    all,
    on_active,
    never
}
