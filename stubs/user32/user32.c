/* Stand-in for the Windows mouse state that USER32.DLL's GetAsyncKeyState reports. Windows is not
   on these machines: the key state is kept here, and the Picker stand-in sets it when the user it
   plays holds a mouse button down. Built as libuser32stub.so; BranoNor113.dll.config maps USER32.DLL
   to it. */
static volatile short key_states[256];

short GetAsyncKeyState(int vKey)
{
    return key_states[vKey & 0xFF];
}

void SetAsyncKeyState(int vKey, int down)
{
    key_states[vKey & 0xFF] = down ? (short)0x8000 : 0;
}
