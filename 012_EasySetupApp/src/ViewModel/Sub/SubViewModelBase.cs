/*
 * Defines what each wizard screen's view model provides: the shared SetupInformationContainer, its
 * own, next and back screen IDs, a title, five transition-button display objects, and whether the
 * window's close button works. Navigation targets are properties, so a screen may compute
 * NextViewID or BackViewID from current state. Each button click method returns a completed task
 * with TransitionActionType.Normal unless a screen overrides it. Screens override only the
 * handlers whose buttons do work.
 */
using EasySetup.App.ViewModel.DispObj;
using GalaSoft.MvvmLight;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub
{
    /// <summary>
    /// サブビューモデルの基底クラス
    /// </summary>
    public abstract class SubViewModelBase : ViewModelBase
    {
        #region Property
        /// <summary>
        /// Set once in the constructor; screens built with the same container share its state.
        /// </summary>
        public SetupInformationContainer SetupInformationContainer { get; }

        /// <summary>
        /// 画面ID
        /// </summary>
        public abstract SubViewID ViewID { get; }

        /// <summary>
        /// 次の画面ID
        /// </summary>
        public abstract SubViewID NextViewID { get; }

        /// <summary>
        /// 戻る画面ID
        /// </summary>
        public abstract SubViewID BackViewID { get; }

        /// <summary>
        /// 画面タイトル名
        /// </summary>
        public abstract string ViewTitleName { get; protected set; }

        /// <summary>
        /// 画面右上の遷移ボタンの表示情報を取得します
        /// </summary>
        public abstract TransitionButtonDispObj RTrans1Button { get; }

        /// <summary>
        /// 画面右上の遷移ボタンの表示情報を取得します
        /// </summary>
        public abstract TransitionButtonDispObj RTrans2Button { get; }

        /// <summary>
        /// 画面右上の遷移ボタンの表示情報を取得します
        /// </summary>
        public abstract TransitionButtonDispObj RTrans3Button { get; }

        /// <summary>
        /// 画面左下の遷移ボタンの表示情報を取得します
        /// </summary>
        public abstract TransitionButtonDispObj LTrans1Button { get; }

        /// <summary>
        /// 画面左下の遷移ボタンの表示情報を取得します
        /// </summary>
        public abstract TransitionButtonDispObj LTrans2Button { get; }

        /// <summary>
        /// 「×」ボタン無効化
        /// </summary>
        public abstract bool IsWindowCloseEnabled { get; protected set; }

        #endregion

        /// <summary>
        /// Lets a screen signal a move without a button press; the event args carry the button type
        /// the move stands for.
        /// </summary>
        public virtual event System.EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        /// <summary>
        /// SubViewModelBaseクラスの新規インスタンスを初期化します
        /// </summary>
        protected SubViewModelBase(SetupInformationContainer container)
        {
            SetupInformationContainer = container;
        }

        #region Method
        public virtual Task<TransitionActionType> OnRTrans1ButtonClickCommand() => Task.FromResult(TransitionActionType.Normal);
        public virtual Task<TransitionActionType> OnRTrans2ButtonClickCommand() => Task.FromResult(TransitionActionType.Normal);
        public virtual Task<TransitionActionType> OnRTrans3ButtonClickCommand() => Task.FromResult(TransitionActionType.Normal);
        public virtual Task<TransitionActionType> OnLTrans1ButtonClickCommand() => Task.FromResult(TransitionActionType.Normal);
        public virtual Task<TransitionActionType> OnLTrans2ButtonClickCommand() => Task.FromResult(TransitionActionType.Normal);

        /// <summary>
        /// Does nothing unless a screen overrides it.
        /// </summary>
        public virtual void OnReTryButtonClick() { }
        #endregion
    }
}
