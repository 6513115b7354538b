/* Stand-in for user32.dll as Jalmevik/src/Forest/base_function.cs calls it: keybd_event,
 * which KeyPress uses to fake Shift+Tab and Down. No key is sent. The parameter types follow
 * the C# declaration (uint, uint, long, long). */

void keybd_event(unsigned int vk, unsigned int scan, long long flags, long long extra)
{
    (void)vk;
    (void)scan;
    (void)flags;
    (void)extra;
}
