using System;
using System.Windows;

namespace cydetra.gui.design {
    /// <summary>
    /// Varáveis que definem as configurações do layout do workspace.
    /// Responsável por definir tamanho dos objetos e porcentagem dos nós.
    /// </summary>
    public class DesignSettings {
        public DesignSettings() {
        }

        /// <summary>
        /// 1f escala padrão do nó.
        /// </summary>
        public static readonly double DefaultNodeScale = 1f;

        /// <summary>
        /// 0.8 porcentagem que define a animação do nó.
        /// </summary>
        public static readonly double ShrinkNodeScale = 0.8;

        /// <summary>
        /// 0.5f meio do nó.
        /// </summary>
        public static readonly double NodeCenterScale = 0.5f;

        /// <summary>
        /// 100 milésimos de segundo de duração de animação dos nós.
        /// </summary>
        public static readonly Duration ShrinkAnimationDuration = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// 150f
        /// </summary>
        public static readonly double NodeWidth = 150;

        /// <summary>
        /// 70f
        /// </summary>
        public static readonly double NodeHeight = 70;

        /// <summary>
        /// 130f
        /// </summary>
        public static readonly double VisibleNodeWidth = (double)130f;

        /// <summary>
        /// 50f
        /// </summary>
        public static readonly double VisibleNodeHeight = (double)50f;

        /// <summary>
        /// 15f
        /// </summary>
        public static readonly double VisibleNodeHeightOffset = (double)15f;
    }
}
