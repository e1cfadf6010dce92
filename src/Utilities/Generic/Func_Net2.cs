namespace Lorsalia.Utilities.Generic
{
    public delegate TResult Func_Net2<in T1, out TResult>(T1 arg1);

    public delegate TResult Func_Net2<in T1, in T2, out TResult>(T1 arg1, T2 arg2);
}
