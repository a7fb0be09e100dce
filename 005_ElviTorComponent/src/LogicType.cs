/*
 * Lists the kinds of flow steps, such as loops, branches, forms and flow control.
 */
namespace ElviTor.Component;

public enum LogicType
{
    common,
    @while,
    dowhile,
    @for,
    ifelse,
    trycatch,
    @switch,
    @foreach,
    parallelforeach,
    init,
    @break,
    @continue,
    form,
    waitconfig,
    endflow,
    notetext,
    callflow,
    group,
    flowstatus,
    stopflow,
    listloop,
    dictionaryloop,
    datatableloop
}
