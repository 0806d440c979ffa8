using UnityEngine;
using DG.Tweening;

//컴포넌트(CanvasGroup, Image, Transform 등)에 트윈이 진행 중인지 확인
public static class ComponentTweenExtensions
{
    public static bool IsTweening(this Component target)
    {
        return DOTween.IsTweening(target);
    }
}
