/*
 * Tracks a line across a grid of 3200 points, read as 50 rows of 64, and compares each row to a
 * scaled reference profile. Each call rotates the points about X and shifts them in Z using the
 * tilt and offset stored in Calculator.Global. PlaneDetection grows a flat region across the grid
 * and nudges that stored tilt, offset and seed cell for the next call. CalculateStuff then finds
 * the best-matching window in each row and fits straight lines through the accepted rows. It maps
 * the line's two end points back through the inverse transform and returns them with the plane
 * mask.
 */
using System;

using Interfaces;

namespace CurbPlugin
{
    public class Calculator
    {
        /// <summary>
        /// Static state shared by every Calculator instance; it persists between calls and carries
        /// corrections from one call to the next.
        /// </summary>
        public static class Global
        {
            /// <summary>
            /// Tilt in degrees used for the forward rotation; PlaneDetection keeps it within 0 to
            /// 360 after each correction.
            /// </summary>
            public static float soll_verdrehung;
            /// <summary>
            /// Z offset added to every point after rotation; it starts at the first call's
            /// cameraTranslation and is then corrected by PlaneDetection.
            /// </summary>
            public static float soll_verschiebung;
            /// <summary>
            /// Index along the 64-point axis where plane growing starts, truncated to int; 0 counts
            /// as unset and becomes 50, and fits of the line move it in steps of 0.5.
            /// </summary>
            public static float soll_startpunkt;
            /// <summary>
            /// Counts plane fits in a row that reached 500 accepted cells or fewer; it stops at 50,
            /// and from then on each such fit resets the seed and the scale.
            /// </summary>
            public static int soll_counter_fit;
            /// <summary>
            /// Set to 0 after an acceptable line, otherwise counted up, stopping at 20.
            /// </summary>
            public static int soll_counter_line;
            /// <summary>
            /// Filled by InitRotationY, stored row-major like mdrehung_x.
            /// </summary>
            public static float[,] mdrehung_y = new float[3, 3];
            /// <summary>
            /// Rebuilt twice per CalculateStuff call: first with +tilt for the forward transform,
            /// then with -tilt for mapping results back.
            /// </summary>
            public static float[,] mdrehung_x = new float[3, 3];
            /// <summary>
            /// Factor on every refColumn value; 0 is treated as 1, and after each call it is held
            /// within 0.7 to 1.3.
            /// </summary>
            public static float skalierung_suchmuster;
            /// <summary>
            /// Makes only the first call copy cameraTranslation and cameraRotation into the
            /// globals; later calls ignore both parameters.
            /// </summary>
            public static bool firstRun = true;
        }

        /// <summary>
        /// sourceData must hold at least 3200 points, with point n of row s at s * 64 + n.
        /// refColumn must reach index 52, because the window reads refColumn[21..52]. The result is
        /// an eight-element object array described where it is filled.
        /// </summary>
        public Object[] CalculateStuff(PointO3D[] sourceData, float cameraTranslation, float cameraRotation, float[] refColumn)
        {
            #region INIT
            // Later calls keep the corrected globals instead of the camera values.
            if (Global.firstRun)
            {
                Global.soll_verschiebung = cameraTranslation;
                Global.soll_verdrehung = cameraRotation;
                Global.firstRun = false;
            }

            PointO3D vektor_pm = new PointO3D(); // Translation 
            float globale_verdrehung; // Rotation um X-Achse

            // The window spans 32 of a row's 64 points and is matched against refColumn starting
            // at index 21. Offset 15 inside the best window picks the point that stands for that
            // row.
            const int quer_fenster = 32;
            const int quer_durchlauf = 21;
            const int suchmuster_groesse = 15;

            int[] spalten_nr = new int[50]; // Nr. der besten Spalte
            float[] spalten_summe = new float[50]; // Summe der Fehlerquadrate im besten Fit

            float max_abweichung;           // Maximale Abweichungssumme für eine Spalte = rauschausblendung
            float zeilen_hoehe = 0f;        // Bester Wert für absoluter Z-Wert des Suchmusters
            float zeilen_neigung = 0f;  
            float zeilen_genauigkeit = 0f;
            float spalten_neigung_wert;

            // Transformed copy of the input, returned as result element 0, so the caller's array
            // stays unchanged.
            PointO3D[] sourceData2 = new PointO3D[3200];

            float[,] col_punkte = new float[2, 50]; // Fit-Klotoide für beste Spalten

            // Fit-Klotoide erstellen
            float[,] ausgleichskoeff = new float[2, 2]; // Ausgleichskoeffizienten für die Ausgleichsgerade 

            // Variablen für Korrekturprogramm
            float[] spalte_gefunden = new float[50];
            float[] zeile_gefunden = new float[50];
            float[] spalte_bereinigt = new float[50];
            float[] zeile_bereinigt = new float[50];

            float[] x_spalten = new float[50];
            float[] y_spalten = new float[50];
            float[] z_spalten = new float[50];

            float[] x_bereinigt = new float[50];
            float[] y_bereinigt = new float[50];
            float[] z_bereinigt = new float[50];

            int spalten_zaehler, bereinigt_zaehler;
            float spalten_summe_x, spalten_summe_x2;
            float bereinigt_summe_x, bereinigt_summe_x2;
            float ax;
            float gerade_a, gerade_b;
            float fit_x_a, fit_x_b, fit_y_a, fit_y_b, fit_z_a, fit_z_b;
            float spalten_fehler_i;
            float mendwert;

            PointO3D startpunkt = new PointO3D();
            PointO3D endpunkt = new PointO3D();
            float kurven_winkel, kurven_hoehe;
            int anzahl_spalten, linien_fehler;

            PointO3D vektor_mitte_position = new PointO3D();
            PointO3D vektor_mitte_richtung = new PointO3D();
            int[] plane = new int[3200];
            float fehler_verdrehung, fehler_verschiebung;

            #endregion

            // Rows whose best window has a squared-error sum at or above this value are left out
            // of the line fit.
            max_abweichung = 0.005f; // Anfangswert für Rauschausblendung

            float fit_fehler = 0;
            int fit_position = 0;

            // Zeilen erzeugen
            #region Zeilenverarbeitung

            globale_verdrehung = Global.soll_verdrehung;
            // Shift applied only along Z after the rotation.
            vektor_pm.Z = Global.soll_verschiebung;
            vektor_pm.X = 0; vektor_pm.Y = 0;

            zeilen_hoehe = 0;
            zeilen_neigung = 0;
            zeilen_genauigkeit = 0;

            // Feldfaktor muss 1 sein wenn keine Referenzwerte gelesen sind
            if (Global.skalierung_suchmuster == 0) { Global.skalierung_suchmuster = 1; }

            // The points are rotated about X by the current tilt and then shifted in Z by the
            // current offset. The inverse transform at the end undoes this in reverse order.
            InitRotationX(globale_verdrehung * Math.PI / 180.0);

            // Transformation der Messpunkte über die Initialmatrix der Translation und Rotation
            for (int i = 0; i < 3200; i++)
            {
                // Rotation first, then shift. The inverse at the end undoes them in the opposite
                // order.
                sourceData2[i] = VectorMulMatrix(sourceData[i], Global.mdrehung_x);
                sourceData2[i] = VectorAddVector(sourceData2[i], vektor_pm);
            }

            // Runs on the transformed points before the row search. Its changes to soll_verdrehung
            // and soll_verschiebung only affect the next call, because this call keeps its angle
            // in globale_verdrehung.
            PlaneDetection(sourceData2, ref plane, ref vektor_mitte_position, ref vektor_mitte_richtung, out fehler_verdrehung, out fehler_verschiebung);
            
            // Spalten
            for (int s = 0; s < 50; s++)
            {
                // i runs from 0 to 31, so the window i..i+31 always stays inside the row's 64
                // points.
                for (int i = 0; i < (64 - quer_fenster); i++) // Mustersuche
                {
                    spalten_summe[s] = 0;

                    // Mean difference between point Z and scaled reference over the window's first
                    // five samples.
                    float upper_z = (sourceData2[s * 64 + i].Z - refColumn[quer_durchlauf + 0] * Global.skalierung_suchmuster
                        + sourceData2[s * 64 + i + 1].Z - refColumn[quer_durchlauf + 1] * Global.skalierung_suchmuster
                        + sourceData2[s * 64 + i + 2].Z - refColumn[quer_durchlauf + 2] * Global.skalierung_suchmuster
                        + sourceData2[s * 64 + i + 3].Z - refColumn[quer_durchlauf + 3] * Global.skalierung_suchmuster
                        + sourceData2[s * 64 + i + 4].Z - refColumn[quer_durchlauf + 4] * Global.skalierung_suchmuster) / 5;

                    // The same mean difference over the window's last five samples. It is used as
                    // the vertical offset that aligns the reference to the data.
                    float lower_z = (sourceData2[s * 64 + i + quer_fenster - 1].Z - refColumn[quer_durchlauf + quer_fenster - 1] * Global.skalierung_suchmuster
                        + sourceData2[s * 64 + i + quer_fenster - 2].Z - refColumn[quer_durchlauf + quer_fenster - 2] * Global.skalierung_suchmuster
                        + sourceData2[s * 64 + i + quer_fenster - 3].Z - refColumn[quer_durchlauf + quer_fenster - 3] * Global.skalierung_suchmuster
                        + sourceData2[s * 64 + i + quer_fenster - 4].Z - refColumn[quer_durchlauf + quer_fenster - 4] * Global.skalierung_suchmuster
                        + sourceData2[s * 64 + i + quer_fenster - 5].Z - refColumn[quer_durchlauf + quer_fenster - 5] * Global.skalierung_suchmuster) / 5;

                    // The offset is clamped to ±0.02, so a mean of 0.05 is treated as 0.02 and the
                    // remaining gap counts as error.
                    if (lower_z > +0.02f)
                        lower_z = +0.02f;

                    if (lower_z < -0.02f)
                        lower_z = -0.02f;
                    
                    spalten_summe[s] = 0;

                    // Squared residual of each of the 32 samples after the reference is shifted by
                    // lower_z.
                    for (int n = 0; n < quer_fenster; n++)
                    {
                        spalten_summe[s] += (
                            refColumn[n + quer_durchlauf] * Global.skalierung_suchmuster - sourceData2[s * 64 + i + n].Z + lower_z)
                            * (refColumn[n + quer_durchlauf] * Global.skalierung_suchmuster - sourceData2[s * 64 + i + n].Z + lower_z);
                    }

                    // The first window position seeds the minimum, its position and heights. Later
                    // positions replace them only when strictly smaller, so on ties the earlier
                    // column wins.
                    if (i == 0 || fit_fehler > spalten_summe[s]) // Summe initialisieren, neue Min-Summe gefunden
                    {
                        fit_fehler = spalten_summe[s];
                        fit_position = i;
                        zeilen_hoehe = upper_z;
                        zeilen_neigung = lower_z;
                    }

                } // for (i=0...64)

                // Messwerte der besten Zeile sichern
                spalten_neigung_wert = (zeilen_hoehe - zeilen_neigung) / refColumn[quer_durchlauf + 3];

                spalten_summe[s] = fit_fehler;
                spalten_nr[s] = fit_position;

                // Each row adds the ratio (upper_z - lower_z) / refColumn[24] taken from its best
                // window. The sum is averaged over all 50 rows, including rows rejected below.
                zeilen_genauigkeit += spalten_neigung_wert;
            } // for (s=0...50)
            zeilen_genauigkeit /= 50;

            // Globale Messwerte der Zeile: Spalten finden die am besten passen

            spalten_zaehler = 0;

            spalten_summe_x = 0;
            spalten_summe_x2 = 0;

            // Max. 50 Spalten mit kleinem Fehler finden
            // Zählvariable der Spalten, die auswertbar sind
            for (int i = 0; i < 50; i++)
            {
                // Only rows under the noise threshold are kept, and they are packed in order into
                // the first spalten_zaehler slots.
                if (spalten_summe[i] < max_abweichung)
                {
                    spalte_gefunden[spalten_zaehler] = spalten_nr[i];
                    // Rows are numbered from 1, so the fitted line is evaluated at 1 for the first
                    // row and 50 for the last.
                    zeile_gefunden[spalten_zaehler] = i + 1;
                    spalten_summe_x += i + 1;               // Summationsformel S(1,n) erweitert
                    spalten_summe_x2 += (i + 1) * (i + 1);  // Summationsformel S(1,n) erweitert
                    // The stored 3D point is the one 15 samples into the row's best window.
                    x_spalten[spalten_zaehler] = sourceData2[i * 64 + spalten_nr[i] + suchmuster_groesse].X;
                    y_spalten[spalten_zaehler] = sourceData2[i * 64 + spalten_nr[i] + suchmuster_groesse].Y;
                    z_spalten[spalten_zaehler] = sourceData2[i * 64 + spalten_nr[i] + suchmuster_groesse].Z;
                    spalten_zaehler++;              // Auswertbare Spalte
                }
            }

            // Summationsformeln der Anzahl der Datensatzpaare
            ax = spalten_zaehler * spalten_summe_x2 - spalten_summe_x * spalten_summe_x;
            // With fewer than two rows ax is 0, and so is every weight below; ax = 1 keeps them 0
            // instead of NaN, so one row gives no line, as none does.
            if (ax == 0) ax = 1;

            // Closed-form least-squares weights, with ax = n·Σx² − (Σx)². Intercept weight: (Σx² −
            // Σx·x_i)/ax. Slope weight: (n·x_i − Σx)/ax. For rows 1, 2, 3: ax = 3·14 − 36 = 6,
            // giving intercept weights 8/6, 2/6, −4/6 and slope weights −3/6, 0, 3/6.
            ausgleichskoeff[0, 0] = spalten_summe_x2 / ax;
            ausgleichskoeff[0, 1] = -spalten_summe_x / ax;
            ausgleichskoeff[1, 0] = -spalten_summe_x / ax;
            ausgleichskoeff[1, 1] = spalten_zaehler / ax;

            for (int i = 0; i < spalten_zaehler; i++)
            {
                col_punkte[0, i] = ausgleichskoeff[0, 0] + ausgleichskoeff[0, 1] * zeile_gefunden[i];
                col_punkte[1, i] = ausgleichskoeff[1, 0] + ausgleichskoeff[1, 1] * zeile_gefunden[i];
            }

            gerade_a = 0;
            gerade_b = 0;

            for (int i = 0; i < spalten_zaehler; i++)
            {
                // Intercept and slope are weighted sums of the window positions. With positions
                // 10, 11, 12 on rows 1 to 3, a = (80 + 22 − 48)/6 = 9 and b = (−30 + 36)/6 = 1, so
                // position = 9 + row.
                gerade_a += col_punkte[0, i] * spalte_gefunden[i];
                gerade_b += col_punkte[1, i] * spalte_gefunden[i];
            }

            // ******************** Bereinigte Liste der Spalten ******************
            bereinigt_zaehler = 0;

            bereinigt_summe_x = 0;
            bereinigt_summe_x2 = 0;

            for (int i = 0; i < spalten_zaehler; i++)
            {
                // Distance, in window positions, between the first fitted line and the row's
                // actual best position.
                spalten_fehler_i = gerade_a + gerade_b * zeile_gefunden[i] - spalte_gefunden[i];

                // The squared residual must be below 4, so rows more than 2 positions off the
                // first line are dropped before refitting.
                if (spalten_fehler_i * spalten_fehler_i < 4)
                {
                    spalte_bereinigt[bereinigt_zaehler] = spalte_gefunden[i];
                    zeile_bereinigt[bereinigt_zaehler] = zeile_gefunden[i];
                    bereinigt_summe_x += zeile_gefunden[i];
                    bereinigt_summe_x2 += zeile_gefunden[i] * zeile_gefunden[i];
                    x_bereinigt[bereinigt_zaehler] = x_spalten[i];
                    y_bereinigt[bereinigt_zaehler] = y_spalten[i];
                    z_bereinigt[bereinigt_zaehler] = z_spalten[i];
                    bereinigt_zaehler++;              // Neue Spalte gebildet
                }
            }

            // The refit uses only the kept rows, with the same closed form and the same guard for
            // a zero denominator.
            ax = bereinigt_zaehler * bereinigt_summe_x2 - bereinigt_summe_x * bereinigt_summe_x;
            if (ax == 0) ax = 1;

            // Berechnung auf Basis der Ausgleichsgeraden y = a + bx
            ausgleichskoeff[0, 0] = bereinigt_summe_x2 / ax;
            ausgleichskoeff[0, 1] = -bereinigt_summe_x / ax;
            ausgleichskoeff[1, 0] = -bereinigt_summe_x / ax;
            ausgleichskoeff[1, 1] = bereinigt_zaehler / ax;

            for (int i = 0; i < bereinigt_zaehler; i++)
            {
                col_punkte[0, i] = ausgleichskoeff[0, 0] + ausgleichskoeff[0, 1] * zeile_bereinigt[i];
                col_punkte[1, i] = ausgleichskoeff[1, 0] + ausgleichskoeff[1, 1] * zeile_bereinigt[i];
            }

            gerade_a = 0;
            gerade_b = 0;

            for (int i = 0; i < bereinigt_zaehler; i++)
            {
                gerade_a += col_punkte[0, i] * spalte_bereinigt[i];
                gerade_b += col_punkte[1, i] * spalte_bereinigt[i];
            }

            // Ausgleichsgeraden der X-, Y- und Z-Werte
            fit_x_a = 0; fit_x_b = 0;
            fit_y_a = 0; fit_y_b = 0;
            fit_z_a = 0; fit_z_b = 0;

            for (int i = 0; i < bereinigt_zaehler; i++)
            {
                // The weights depend only on row numbers, so one weight set fits X, Y and Z
                // against row number.
                fit_x_a += col_punkte[0, i] * x_bereinigt[i];
                fit_x_b += col_punkte[1, i] * x_bereinigt[i];
                fit_y_a += col_punkte[0, i] * y_bereinigt[i];
                fit_y_b += col_punkte[1, i] * y_bereinigt[i];
                fit_z_a += col_punkte[0, i] * z_bereinigt[i];
                fit_z_b += col_punkte[1, i] * z_bereinigt[i];
            }

            // The ends are evaluated at rows 1 and 50 even when those rows were not kept, so they
            // may be extrapolated.
            startpunkt.X = fit_x_a + fit_x_b * 1;
            startpunkt.Y = fit_y_a + fit_y_b * 1;
            startpunkt.Z = fit_z_a + fit_z_b * 1;
            endpunkt.X = fit_x_a + fit_x_b * 50;
            endpunkt.Y = fit_y_a + fit_y_b * 50;
            endpunkt.Z = fit_z_a + fit_z_b * 50;

            // Abweichung der Geraden zu den Messdaten
            mendwert = 0;

            for (int i = 0; i < bereinigt_zaehler; i++)
            {
                // Sum of squared residuals of the refit line, measured in window positions.
                mendwert += (gerade_a + gerade_b * zeile_bereinigt[i] - spalte_bereinigt[i]) * (gerade_a + gerade_b * zeile_bereinigt[i] - spalte_bereinigt[i]);
            }

            // Mean Y of the two end points. It is returned negated.
            kurven_hoehe = (startpunkt.Y + endpunkt.Y) / 2;
            // Direction of the line in the X-Y plane, in degrees, with atan2 covering all four
            // quadrants.
            kurven_winkel = (float)Math.Atan2(endpunkt.Y - startpunkt.Y, endpunkt.X - startpunkt.X) * 180f / (float)Math.PI;
            // Counts rows that passed the noise threshold, before outlier removal.
            anzahl_spalten = spalten_zaehler;
            // The cast applies before the division, so a mendwert of 7.9 becomes 7 and then 3.
            linien_fehler = (int)mendwert / 2;

            if (anzahl_spalten > 30 && linien_fehler < 10)
            {
                // Compares the fitted position at row 25, plus 25, with the current seed index.
                // The seed moves 0.5 toward that value on each good fit, so it follows the line
                // gradually.
                if (gerade_a + suchmuster_groesse + 10f + gerade_b * 25f > Global.soll_startpunkt)
                {
                    Global.soll_startpunkt += 0.5f;
                }
                else
                {
                    Global.soll_startpunkt -= 0.5f;
                }
            }

            if (anzahl_spalten > 15 && linien_fehler < 10)
            {
                // A line with more than 15 rows and an error under 10 clears the counter.
                Global.soll_counter_line = 0;
            }
            else if (Global.soll_counter_line < 20)
            {
                Global.soll_counter_line++;
            }

            // The mean ratio feeds back into the reference scale: a ratio of 0.3 multiplies it by
            // 1.1, and −0.3 by 0.9.
            Global.skalierung_suchmuster *= 1f + zeilen_genauigkeit / 3f;

            if (Global.skalierung_suchmuster > 1.3f)
            {
                Global.skalierung_suchmuster = 1.3f;
            }

            if (Global.skalierung_suchmuster < 0.7f)
            {
                Global.skalierung_suchmuster = 0.7f;
            }

            #endregion

            // Elements: 0 transformed points, 1 negated height, 2 row count, 3 line error, 4 angle
            // in degrees, 5 and 6 start and end points in input coordinates, 7 plane mask.
            Object[] ergebnis = new Object[8];
            ergebnis[0] = sourceData2;
            ergebnis[1] = -kurven_hoehe;
            ergebnis[2] = anzahl_spalten;
            ergebnis[3] = linien_fehler;
            ergebnis[4] = kurven_winkel;

            // Uses the local angle, not the global that PlaneDetection may have changed, so the
            // inverse matches the forward rotation of this call.
            InitRotationX(-globale_verdrehung * Math.PI / 180.0);

            // TransPoint subtracts the shift, then applies the −tilt rotation, undoing the
            // rotate-then-add applied to the input.
            ergebnis[5] = TransPoint(startpunkt, vektor_pm, Global.mdrehung_x);
            ergebnis[6] = TransPoint(endpunkt, vektor_pm, Global.mdrehung_x);
            ergebnis[7] = plane;
            return ergebnis;
        }

        /// <summary>
        /// Breadth-first region growing over a 64-by-50 grid, starting from the seed cell
        /// (soll_startpunkt, 25). A cell is accepted when its local normal lies close to the
        /// running plane normal and its offset along that normal is close to p_mitte. Accepted
        /// cells refine the running normal and centroid, and only they queue their unvisited
        /// neighbours. The caller's plane array is overwritten with the visit mask. When the region
        /// is large enough, the final normal's tilt and the centroid Z correct the globals.
        /// </summary>
        public void PlaneDetection(PointO3D[] sourceData, ref int[] plane, ref PointO3D vektor_mitte_position, ref PointO3D vektor_mitte_richtung, out float fehler_verdrehung, out float fehler_verschiebung)
        {
            // Each correction applies one fifth of the measured error. The offset is corrected
            // only when the tilt error is below 2 degrees.
            const float max_korrektor = 5f;
            const float min_abweichung = 2;

            PointO3D a1, b1, c1;
            // Indexed [point in row, row], so the point at sourceData[s * 64 + n] sits at [n, s].
            PointO3D[,] Matrixpunkte = new PointO3D[64, 50];
            // Cell codes: 2 is the seed, 1 has been queued (whether or not it was accepted), 0 has
            // not been reached.
            int[,] planes = new int[64, 50];
            // Queue of [n, s] pairs. gefunden is the last filled slot, and each cell is queued at
            // most once, so 3200 slots are enough.
            int[,] pl = new int[3200, 2];
            float p_mitte;

            int soll_muster = 25;

            // Treats an unset seed as index 50.
            if (Global.soll_startpunkt == 0)
                Global.soll_startpunkt = 50;

            // Fractional seeds are truncated, so 47.5 starts at cell 47.
            int end_muster = (int)Global.soll_startpunkt;

            // Rekursion Seed und initialisieren der Variablen
            int gefunden = 0;
            // The seed takes slot 0 and is not processed again, so processing starts at slot 1.
            pl[gefunden, 0] = end_muster;
            pl[gefunden, 1] = soll_muster;
            planes[end_muster, soll_muster] = 2;

            int positiv = 1;
            int aktuell = 1;

            // Referenz Matrix der Messpunkte einlesen
            for (int s = 0; s < 50; s++) 
            {
                for (int n = 0; n < 64; n++) 
                {
                    Matrixpunkte[n, s] = sourceData[(s * 64) + n];
                }
            }

            // Seed
            a1 = Matrixpunkte[end_muster, soll_muster] - Matrixpunkte[end_muster + 1, soll_muster];
            b1 = Matrixpunkte[end_muster, soll_muster] - Matrixpunkte[end_muster, soll_muster + 1];
            // The seed normal is the normalized cross product of the differences to its +1
            // neighbours along both grid axes.
            c1 = kreuzprodukt(a1, b1);
            c1 = norm(c1);
            vektor_mitte_richtung = c1;

            // The starting centroid is the mean of the seed and those two neighbours.
            vektor_mitte_position = (Matrixpunkte[end_muster, soll_muster]
                + Matrixpunkte[end_muster + 1, soll_muster] + Matrixpunkte[end_muster, soll_muster + 1]) / 3f;

            // Plane offset: the centroid projected onto the normal. Cells are compared against
            // this value.
            p_mitte = VectorMulVektor(c1, vektor_mitte_position);
            // Seed Vector für die Rekursion fertig

            // Rekursion begin
            if (soll_muster > 1)
            {
                // The test is "< 2" here and "== 0" later. Only the seed is 2 at this point, so
                // each of its neighbours is queued once.
                if (planes[end_muster, soll_muster - 1] < 2)
                {
                    planes[end_muster, soll_muster - 1] = 1;
                    gefunden++;
                    pl[gefunden, 0] = end_muster;
                    pl[gefunden, 1] = soll_muster - 1;
                }
            }

            if (soll_muster < 49)
            {
                if (planes[end_muster, soll_muster + 1] < 2)
                {
                    planes[end_muster, soll_muster + 1] = 1;
                    gefunden++;
                    pl[gefunden, 0] = end_muster;
                    pl[gefunden, 1] = soll_muster + 1;
                }
            }

            if (end_muster > 1)
            {
                if (planes[end_muster - 1, soll_muster] < 2)
                {
                    planes[end_muster - 1, soll_muster] = 1;
                    gefunden++;
                    pl[gefunden, 0] = end_muster - 1;
                    pl[gefunden, 1] = soll_muster;
                }
            }

            if (soll_muster < 63)
            {
                if (planes[end_muster + 1, soll_muster] < 2)
                {
                    planes[end_muster + 1, soll_muster] = 1;
                    gefunden++;
                    pl[gefunden, 0] = end_muster + 1;
                    pl[gefunden, 1] = soll_muster;
                }
            }

            // Nachbarpunkt analysieren
            while (aktuell <= gefunden)
            {
                // aktuell starts at 1 and trails gefunden. The loop ends when every queued cell
                // has been checked.
                end_muster = pl[aktuell, 0];
                soll_muster = pl[aktuell, 1];

                // Vektor der Rekursion abtasten
                a1 = Matrixpunkte[end_muster, soll_muster] - Matrixpunkte[end_muster + 1, soll_muster];
                b1 = Matrixpunkte[end_muster, soll_muster] - Matrixpunkte[end_muster, soll_muster + 1];
                // Local normal from the same two forward differences as the seed, so each
                // processed cell reads its +1 neighbours on both axes.
                c1 = kreuzprodukt(a1, b1);
                c1 = norm(c1);

                // Suche in einem Handlungskreis des Referenzvektors
                if ((VectorMulVektor(vektor_mitte_richtung, c1) > 0.95f) && Math.Abs(VectorMulVektor(Matrixpunkte[end_muster, soll_muster], vektor_mitte_richtung) - p_mitte) < 8)
                {
                    // The cell passes when the normals' dot product exceeds 0.95 (within about
                    // 18°) and its offset along the running normal differs from p_mitte by less
                    // than 8. The new normal is the old one weighted by the number of accepted
                    // cells plus this cell's normal, then renormalized.
                    vektor_mitte_richtung = vektor_mitte_richtung * positiv + c1;
                    vektor_mitte_richtung = norm(vektor_mitte_richtung);
                    // Running mean: with 3 accepted cells at mean Z 1.0 and a new cell at Z 2.0,
                    // the mean Z becomes (3 + 2)/4 = 1.25.
                    vektor_mitte_position = ((vektor_mitte_position * positiv) + Matrixpunkte[end_muster, soll_muster]) / (positiv + 1);
                    // The offset is recomputed from the updated centroid, projected onto this
                    // cell's own normal c1.
                    p_mitte = VectorMulVektor(c1, vektor_mitte_position);
                    positiv = positiv + 1;

                    if (soll_muster > 1)
                    {
                        // Checking for 0 keeps rejected cells, which are already marked 1, from
                        // being queued again.
                        if (planes[end_muster, soll_muster - 1] == 0)
                        {
                            planes[end_muster, soll_muster - 1] = 1;
                            gefunden++;
                            pl[gefunden, 0] = end_muster;
                            pl[gefunden, 1] = soll_muster - 1;
                        }
                    }
                    // These limits keep every queued cell's +1 neighbours inside the grid when its
                    // normal is computed.
                    if (soll_muster < 48)
                    {
                        if (planes[end_muster, soll_muster + 1] == 0)
                        {
                            planes[end_muster, soll_muster + 1] = 1;
                            gefunden = gefunden + 1;
                            pl[gefunden, 0] = end_muster;
                            pl[gefunden, 1] = soll_muster + 1;
                        }
                    }
                    if (end_muster > 1)
                    {
                        if (planes[end_muster - 1, soll_muster] == 0)
                        {
                            planes[end_muster - 1, soll_muster] = 1;
                            gefunden = gefunden + 1;
                            pl[gefunden, 0] = end_muster - 1;
                            pl[gefunden, 1] = soll_muster;
                        }
                    }
                    if (end_muster < 62)
                    {
                        if (planes[end_muster + 1, soll_muster] == 0)
                        {
                            planes[end_muster + 1, soll_muster] = 1;
                            gefunden++;
                            pl[gefunden, 0] = end_muster + 1;
                            pl[gefunden, 1] = soll_muster;
                        }
                    }
                }
                aktuell++;
            }

            // Einlesen der Messdaten die zur Ebene passen
            for (int s = 0; s < 50; s++)
            {
                for (int n = 0; n < 64; n++)
                {
                    // The mask is stored in reverse source order: cell [0, 0] goes to plane[3199]
                    // and cell [63, 49] to plane[0].
                    plane[3199 - ((s * 64) + n)] = planes[n, s];
                }
            }

            // Tilt of the final normal about X in degrees. (0, 0, −1) gives 0, and (0, 0.1,
            // −0.995) gives about −5.7.
            fehler_verdrehung = -(float)Math.Atan2(vektor_mitte_richtung.Y, -vektor_mitte_richtung.Z) * 180f / (float)Math.PI;
            // Centroid height of the accepted region in transformed coordinates.
            fehler_verschiebung = vektor_mitte_position.Z;
            
            // positiv counts the seed plus each accepted cell, so more than 500 means more than
            // 499 cells passed the test.
            if (positiv > 500)
            {
                Global.soll_counter_fit = 0;
                // A 10° tilt error changes the stored tilt by 2°.
                Global.soll_verdrehung += fehler_verdrehung / max_korrektor; 

                // Keeps the tilt within 0 to 360 after a single step; exactly 360 is left as it
                // is.
                if (Global.soll_verdrehung > 360)
                {
                    Global.soll_verdrehung -= 360;
                }
                else if (Global.soll_verdrehung < 0)
                {
                    Global.soll_verdrehung += 360;
                }
                
                // The offset step of −Z/5 moves the region's centroid toward Z = 0 on later calls.
                if (Math.Abs(fehler_verdrehung) < min_abweichung)
                {
                    Global.soll_verschiebung += -vektor_mitte_position.Z / max_korrektor;
                }
            }
            else
            {
                // Abprüfen ob das Ergebnis stabil ist
                if (Global.soll_counter_fit < 50)
                {
                    // Counts small regions up to 50. After that, each further small region resets
                    // the seed to 45 and the scale to 1 until a large region clears the counter.
                    Global.soll_counter_fit++;
                }
                else
                {
                    // letzte Rückfalloption 
                    Global.soll_startpunkt = 45;
                    Global.skalierung_suchmuster = 1.0f;
                }
            }
        }

        #region Helper functions

        // crossproduct
        private PointO3D kreuzprodukt(PointO3D a, PointO3D b)
        {
            PointO3D p;
            p.X = (a.Y * b.Z - a.Z * b.Y);
            p.Y = (a.Z * b.X - a.X * b.Z);
            p.Z = (a.X * b.Y - a.Y * b.X);
            p.I = 0;
            return p;
        }

        // normalize vector
        private PointO3D norm(PointO3D a)
        {
            PointO3D p;
            // Length is built in two square-root steps. A zero vector divides by zero, and because
            // float division does not throw, the components become NaN, which then fails every
            // comparison.
            float alpha = (float)System.Math.Sqrt(a.X * a.X + a.Y * a.Y);
            alpha = (float)System.Math.Sqrt(alpha * alpha + a.Z * a.Z);
            p.X = a.X / alpha;
            p.Y = a.Y / alpha;
            p.Z = a.Z / alpha;
            p.I = 0;
            return p;
        }

        // vector length
        private float abs(PointO3D a) 
        {
            // Euclidean length computed the same way as in norm.
            float alpha = (float)System.Math.Sqrt(a.X * a.X + a.Y * a.Y);
            alpha = (float)System.Math.Sqrt(alpha * alpha + a.Z * a.Z);
            return alpha;
        }
        private PointO3D VectorMulMatrix(PointO3D punkt, float[,] matrix)
        {
            PointO3D p;
            p.X = punkt.X * matrix[0, 0] + punkt.Y * matrix[0, 1] + punkt.Z * matrix[0, 2];
            p.Y = punkt.X * matrix[1, 0] + punkt.Y * matrix[1, 1] + punkt.Z * matrix[1, 2];
            p.Z = punkt.X * matrix[2, 0] + punkt.Y * matrix[2, 1] + punkt.Z * matrix[2, 2];
            p.I = 0;
            return p;
        }
        private float VectorMulVektor(PointO3D a, PointO3D b)
        {
            // Dot product, used both for normal alignment and for a point's offset along a normal.
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
        private PointO3D VectorAddVector(PointO3D punkt, PointO3D Summand)
        {
            PointO3D p;
            p.X = punkt.X + Summand.X;
            p.Y = punkt.Y + Summand.Y;
            p.Z = punkt.Z + Summand.Z;
            p.I = 0;
            return p;
        }

        private PointO3D TransPoint(PointO3D p1, PointO3D pm, float[,] matrix)
        {
            PointO3D p2;
            PointO3D p3;
            // Unlike the other helpers, this one keeps the input point's I.
            p2.I = p1.I;
            p3.I = p1.I;
            // Subtracts the shift before rotating, which is the reverse order of the forward
            // transform.
            p2.X = p1.X - pm.X;
            p2.Y = p1.Y - pm.Y;
            p2.Z = p1.Z - pm.Z;
            p3.X = p2.X * matrix[0, 0] + p2.Y * matrix[0, 1] + p2.Z * matrix[0, 2];
            p3.Y = p2.X * matrix[1, 0] + p2.Y * matrix[1, 1] + p2.Z * matrix[1, 2];
            p3.Z = p2.X * matrix[2, 0] + p2.Y * matrix[2, 1] + p2.Z * matrix[2, 2];
            return p3;
        }

        private void InitRotationY(double winkel)
        {
            // Initialisierung der Drehmatrix um die Y-Achse
            Global.mdrehung_y[0, 0] = (float)Math.Cos(winkel);
            Global.mdrehung_y[0, 1] = 0;
            // Rotation about Y by winkel radians: x' = x·cos + z·sin and z' = −x·sin + z·cos, with
            // Y unchanged.
            Global.mdrehung_y[0, 2] = (float)Math.Sin(winkel);
            Global.mdrehung_y[1, 0] = 0;
            Global.mdrehung_y[1, 1] = 1;
            Global.mdrehung_y[1, 2] = 0;
            Global.mdrehung_y[2, 0] = -(float)Math.Sin(winkel);
            Global.mdrehung_y[2, 1] = 0;
            Global.mdrehung_y[2, 2] = (float)Math.Cos(winkel);
        }

        private void InitRotationX(double winkel)
        {
            // Initialisierung der Drehmatrix um die X-Achse
            Global.mdrehung_x[0, 0] = 1.0f;
            Global.mdrehung_x[0, 1] = 0f;
            Global.mdrehung_x[0, 2] = 0f;
            Global.mdrehung_x[1, 0] = 0f;
            // Rotation about X by winkel radians: y' = y·cos − z·sin and z' = y·sin + z·cos. At
            // 90° the point (0, 1, 0) maps to (0, 0, 1).
            Global.mdrehung_x[1, 1] = (float)Math.Cos(winkel);
            Global.mdrehung_x[1, 2] = -(float)Math.Sin(winkel);
            Global.mdrehung_x[2, 0] = 0f;
            Global.mdrehung_x[2, 1] = (float)Math.Sin(winkel);
            Global.mdrehung_x[2, 2] = (float)Math.Cos(winkel);
        }
        #endregion
    }
}
