/*
 * Costs the unbatched part of sub-product transfers by consuming stock entries in list order, each
 * at its own unit cost. The method first stores the given inputs as the stock list for the
 * sub-product in a shared list of per-product matrices. Then, for each matching transfer with an
 * unbatched entry, it draws the needed quantity from that stock and writes the cost to the entry
 * and the transfer. Quantities are subtracted from the Input objects themselves, so later
 * transfers and later calls see only what is left.
 */
using System;
using System.Linq;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.Transfers;
using System.Collections.Generic;

namespace Evvitro.PO.Backend.Models.Inventory
{
    public class TransferService
    {
        public void CalculationTotalCostWithoutBatch(List<Input> listInput, long subProductId, List<MatrixInputsByProduct> listInputWithoutBatch,
            List<SubProductTransfer> subProductsTransfer)
        {
            try
            {
                // Keeps one matrix per product id: the first match gets the new list, otherwise
                // one is added, so the lookup further down finds listInput.
                var inputs = listInputWithoutBatch.Where(c => c.ProductId == subProductId).FirstOrDefault();
                if (inputs == null)
                {
                    listInputWithoutBatch.Add(new MatrixInputsByProduct
                    {
                        ProductId = subProductId,
                        ListInput = listInput
                    });
                }
                else
                {
                    inputs.ListInput = listInput;
                }

                // Several transfers of the same sub-product draw from the same stock in turn; the
                // first takes what it needs before the next sees the rest.
                foreach (var subProductTransfer in subProductsTransfer.Where(c => c.SubProductId == subProductId)) //Producto
                {
                    var withBatch = subProductTransfer.Batches.Where(c => c.Batch.ToLower() != "");  //Producto con Lote
                    // Only the first entry with an empty Batch is costed; a transfer without one
                    // keeps its totals unchanged.
                    var subProductWithoutBatch = subProductTransfer.Batches.Where(c => c.Batch.ToLower() == "").FirstOrDefault();//Producto sin Lote

                    if (subProductWithoutBatch != null) //Calcular el DetailProductionOrder anterior
                    {
                        var subProductInputs = listInputWithoutBatch.Where(c => c.ProductId == subProductTransfer.SubProductId).FirstOrDefault();
                        if (subProductInputs!= null && subProductInputs.ListInput.Count > 0)
                        {
                            // The need is the produced quantity times the units, e.g. 5 produced
                            // at 2 units each needs 10.
                            decimal toConsumeWithoutBatchQty = subProductWithoutBatch.QuantityProduced * subProductTransfer.Units; //Cantidad de producir
                            decimal totalCostWithoutBatch = 0;
                            // Entries already used up are skipped. The filtered list holds the
                            // same objects, so the decrements below change listInput itself.
                            var inputsQty = subProductInputs.ListInput.Where(c => c.Quantity>0).ToList();
                            int inputIndex = 0;

                            // Consuming walks the entries in order. Take 10 needed against entries
                            // of 4 at 3.00 and 8 at 5.00: the first gives 12.00 and leaves 6
                            // needed, the second gives 30.00 and keeps 2, for a total of 42.00. If
                            // stock runs out before the need is met, only the stock there is costs.
                            while (toConsumeWithoutBatchQty > 0 && inputIndex < inputsQty.Count)
                            {
                                if (inputsQty[inputIndex].Quantity >= toConsumeWithoutBatchQty)
                                {
                                    inputsQty[inputIndex].Quantity -= toConsumeWithoutBatchQty;
                                    totalCostWithoutBatch += inputsQty[inputIndex].UnitCost * toConsumeWithoutBatchQty;
                                    toConsumeWithoutBatchQty = 0;
                                }
                                else if (toConsumeWithoutBatchQty > inputsQty[inputIndex].Quantity)
                                {
                                    toConsumeWithoutBatchQty -= inputsQty[inputIndex].Quantity;
                                    totalCostWithoutBatch += inputsQty[inputIndex].UnitCost * inputsQty[inputIndex].Quantity;
                                    inputsQty[inputIndex].Quantity = 0;
                                }
                                inputIndex++;
                            }
                            subProductWithoutBatch.TotalCost = totalCostWithoutBatch;
                            // Costs of the batched entries must already be set, e.g. 42.00
                            // unbatched plus batches of 5.00 and 3.00 gives 50.00.
                            subProductTransfer.TotalCost = totalCostWithoutBatch + (withBatch == null ? 0 : withBatch.Sum(c => c.TotalCost));
                        }
                        else
                        {
                            // With no stock for the product, the unbatched part costs nothing and
                            // the transfer total is the batched sum alone.
                            subProductWithoutBatch.TotalCost = 0;
                            subProductTransfer.TotalCost = (withBatch == null ? 0 : withBatch.Sum(c => c.TotalCost));
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }


    }
}
