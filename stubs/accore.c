/* Stand-in for AutoCAD's accore.dll (not AutoCAD): acedCmd runs the command that the stand-in's
   ResultBuffer hands it as a function pointer. */
typedef int (*command_callback)(void);

int acedCmd(void *resultBuffer)
{
    return ((command_callback)resultBuffer)();
}
