/*
 * Pools window frames: Awake pushes each child of m_Transform onto a stack, deactivating it, and
 * FFWindow pops one on enable and pushes it back on disable. It also holds the curves and sounds
 * windows use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FFWindowManager : SingletonMonoBehaviour<FFWindowManager> {
	public AnimationCurve	m_WindowMovemnt_In;
	public AnimationCurve	m_WindowMovemnt_Out;
	public AudioPoolClip	m_WindowAudioIn;
	public AudioPoolClip	m_WindowAudioOut;
	public Camera 			m_ScreenSizeCamera;
    
    private Stack<Transform>    m_WindowsTransformStack;
    
	public override void Awake() {
		base.Awake();

		m_WindowsTransformStack = new Stack<Transform>();		

        for(int i = 0; i < m_Transform.childCount; i++) {
            PushWindow(m_Transform.GetChild(i));
        }
	}

    
    public Transform PopWindow(Transform lParent) {
		// Last pushed frame comes out first; Pop on an empty stack throws, so the pool needs a
		// child per concurrently enabled window.
		return m_WindowsTransformStack.Pop();
    }
    
	
    public void PushWindow(Transform lWindow) {
        if(lWindow != null) {
	        m_WindowsTransformStack.Push(lWindow);
		        
	        lWindow.gameObject.SetActive(false);
	    }
    }
}
