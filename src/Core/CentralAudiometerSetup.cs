using System;

namespace ZentralAudiometer.Core
{
    /// <summary>
    /// Cette classe regroupe les paramètres de configuration de l'audiomètre central.
    /// ATTENTION : ce sont des valeurs OPTIMISEES pour les besoin de l'application,
    ///             elles ne peuvent être modifiées par l'utilisateur.
    /// Ces valeurs sont calculées lors du changement du jeu de tests
    /// </summary>
    class CentralAudiometerSetup
    {
        // La durée du test est exprimé en SECONDES
        private int m_duration; // defaut 180 secondes = 3 min
        // nombre de répétitions d'étalement d'une meme intensité
        private int m_nbRepetition; // defaut 4 répétitions
        // nombre d'erreurs maxi autorisées par fenetre glissante
        private int m_nbMaxErrors; // defaut 3 erreurs maxi sur les 7 derniers tirages
        // taille de la fenetre glissante pour le comptage du nb d'erreurs
        private int m_errorWindow; // defaut 7 tirages maxi
        // intensité de démarrage (il ne peut y avoir de changement par l'utilisateur
        private int m_startIsi;
        // Intensité minimale (intensité en dessous de laquelle le test s'arrète)
        private int m_minIsi;

        // La période de nouveau test est exprimée en MILLISECONDES
        private int m_delayTime;

        // Pas d'augmentation d'intensité
        private int m_isiIncreaseSteps;

        // Nombre maxi de tirages (pour être sur d'arriver à la fin du test)
        private const int NbMaxItemsDefault = 40;
        public const int NbMaxItemsDemo = 8;
        private int m_nbMaxItems;
        private DateTime m_startTestTime;

        /// <summary>
        /// Both intensities are stored as given, with no check that startIsi is above minIsi.
        /// </summary>
        public CentralAudiometerSetup(int startIsi, int minIsi) : base()
        {
            // Stored in seconds; getDurationTime() returns 180 * 1000 = 180000 ms.
            m_duration = 180; // 180 secondes = 3 minutes
            m_nbRepetition = 4;
            // Unlike the duration, this delay is already in milliseconds and is returned
            // unconverted.
            m_delayTime = 500;
            m_isiIncreaseSteps = 4;

            // Together with the window below: at most 3 errors among the last 7 draws.
            m_nbMaxErrors = 3;
            m_errorWindow = 7;

            // The constructor always applies the default of 40; the demo limit of 8 is not applied
            // here.
            m_nbMaxItems = NbMaxItemsDefault;

            // ceci sont des paramètres figés, non modifiables par l'utilisateur
            m_startIsi = startIsi;
            m_minIsi = minIsi;
        }

        // Retourne la valeur en Isi du démarrage
        public int getStartIsi() { return m_startIsi; }

        // Retourne la durée du test en millicondes
        public int getDurationTime() { return m_duration * 1000; }

        // Retourne la durée du delai de démarrage d'un nouveau test
        public int getDelayTime() { return m_delayTime; }

        // Retourne le nombre maxi d'erreurs avant d'arrèter le test
        public int getNbMaxErrors() { return m_nbMaxErrors; }

        // Retourne le nombre maxi de tirages avant d'arrèter le test
        public int getNbMaxItems() { return m_nbMaxItems; }

        // retourne le niveau minimal d'intensité en dessous du quel le test s'arrète
        public int getMinIsi() { return m_minIsi; }

        // Retourne la taille de la fenetre de calcul du nb d'erreurs
        public int getErrorWindowSize() { return m_errorWindow; }

        // Retourne le pas utilisé des qu'il y a UNE BONNE réponse
        public int getIsiIncreaseSteps() { return m_isiIncreaseSteps; }

        public int getMaxRepetitions() { return m_nbRepetition; }

        /// <summary>
        /// Returns DateTime.MinValue (the default) until reset() has been called at least once.
        /// </summary>
        public DateTime getStartTestTime() { return m_startTestTime; }
        /// <summary>
        /// DateTime.Now is local time, so an elapsed time measured from this stamp can include a
        /// clock change.
        /// </summary>
        private void updateStartTestTime() { m_startTestTime = DateTime.Now; }

        /// <summary>
        /// Only restamps the start time; every other setting keeps the value set by the
        /// constructor.
        /// </summary>
        public void reset()
        {
            updateStartTestTime();
        }
    }
}
